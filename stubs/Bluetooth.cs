// Stands in for Android's Bluetooth LE API (Android.Bluetooth, Android.Bluetooth.LE, Java.Util.UUID)
// and for the radio around it: the peripherals that the launcher's commands put in range, each
// with one GATT service, and the one the app connects to, which prints what is written to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Bluetooth.LE;
using Android.Content;
using Java.Util;

namespace Java.Util
{
    public sealed class UUID
    {
        readonly Guid value;

        UUID(Guid value)
        {
            this.value = value;
        }

        public static UUID FromString(string name)
        {
            // Guid.Parse throws FormatException and also accepts forms such as braces or no
            // hyphens. Java's UUID.fromString accepts only the hyphenated form and throws
            // IllegalArgumentException.
            return new UUID(Guid.Parse(name));
        }

        public override bool Equals(object obj)
        {
            return obj is UUID other && other.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}

namespace Android.Bluetooth
{
    /// <summary>
    /// The radio's state, reset by the launcher at each start.
    /// </summary>
    static class Radio
    {
        internal static readonly UUID ClientCharacteristicConfig = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        internal static bool On;
        internal static BluetoothManager Manager;
        internal static List<BluetoothDevice> Advertisers;
        internal static ScanCallback Scan;
        internal static IList<ScanFilter> Filters;
        internal static BluetoothGatt Connected;

        internal static void Reset()
        {
            On = true;
            Manager = new BluetoothManager();
            Advertisers = new List<BluetoothDevice>();
            Scan = null;
            Connected = null;
        }

        internal static void Advertise(string name, string service, IEnumerable<string> characteristics)
        {
            BluetoothGattService table = new BluetoothGattService(UUID.FromString(service), characteristics.Select(c => new BluetoothGattCharacteristic(UUID.FromString(c))).ToList());
            BluetoothDevice device = new BluetoothDevice(name, table);
            Advertisers.Add(device);
            Report(device);
        }

        /// <summary>
        /// Passes the advertiser to the running scan where a filter lets it through; a filter with
        /// no name lets every advertiser through.
        /// </summary>
        internal static void Report(BluetoothDevice device)
        {
            if (Scan != null && Filters.Any(f => f.DeviceName == null || f.DeviceName == device.Name))
            {
                Scan.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(device));
            }
        }

        /// <summary>
        /// The connected peripheral sends a notification of the characteristic.
        /// </summary>
        internal static void Notify(string characteristic, byte[] value)
        {
            BluetoothGattCharacteristic chr = Connected?.Device.Service.GetCharacteristic(UUID.FromString(characteristic));
            if (chr == null)
            {
                Launcher.Print("no connected peripheral has " + characteristic);
                return;
            }
            chr.SetValue(value);
            BluetoothGattDescriptor config = chr.GetDescriptor(ClientCharacteristicConfig);
            if (chr.Listening && config.Written.SequenceEqual(BluetoothGattDescriptor.EnableNotificationValue))
            {
                Connected.Callback.OnCharacteristicChanged(Connected, chr);
            }
        }
    }

    public enum GattStatus
    {
        Success = 0
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connected = 2
    }

    public class BluetoothManager
    {
        public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();
    }

    public class BluetoothAdapter
    {
        readonly BluetoothLeScanner scanner = new BluetoothLeScanner();

        /// <summary>
        /// Null while Bluetooth is off.
        /// </summary>
        public BluetoothLeScanner BluetoothLeScanner
        {
            get { return Radio.On ? scanner : null; }
        }
    }

    public class BluetoothDevice
    {
        internal readonly BluetoothGattService Service;

        internal BluetoothDevice(string name, BluetoothGattService service)
        {
            Name = name;
            Service = service;
        }

        public string Name { get; }

        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            BluetoothGatt gatt = new BluetoothGatt(this, callback);
            // OnConnectionStateChange runs inside this call, before the gatt is returned; on
            // Android it arrives later on another thread. The context and autoConnect arguments
            // are ignored.
            gatt.Connect();
            return gatt;
        }
    }

    public class BluetoothGatt
    {
        internal readonly BluetoothDevice Device;
        internal readonly BluetoothGattCallback Callback;
        // A descriptor write that the peripheral has not answered yet; the client takes one
        // request at a time.
        bool busy;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            Device = device;
            Callback = callback;
        }

        /// <summary>
        /// Reports Connected to the callback; a gatt that is connected already stays as it is.
        /// </summary>
        public bool Connect()
        {
            if (Radio.Connected != this)
            {
                Radio.Connected = this;
                Callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
            }
            return true;
        }

        public bool DiscoverServices()
        {
            // OnServicesDiscovered runs at once inside this call, unlike Android, which reports
            // the discovery later from another thread.
            Callback.OnServicesDiscovered(this, GattStatus.Success);
            return true;
        }

        public BluetoothGattService GetService(UUID uuid)
        {
            return Device.Service.Uuid.Equals(uuid) ? Device.Service : null;
        }

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            characteristic.Listening = enable;
            return true;
        }

        /// <summary>
        /// The peripheral keeps the value written; EnableNotificationValue on a characteristic's
        /// 2902 descriptor has it send that characteristic's notifications. Its answer,
        /// OnDescriptorWrite, comes through the UI queue; until then another write is refused.
        /// </summary>
        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            if (busy)
            {
                return false;
            }
            busy = true;
            descriptor.Written = descriptor.Value;
            Launcher.Post(() =>
            {
                busy = false;
                Callback.OnDescriptorWrite(this, descriptor, GattStatus.Success);
            });
            return true;
        }

        /// <summary>
        /// Ends the connection; the peripheral sends no more notifications to it.
        /// </summary>
        public void Close()
        {
            if (Radio.Connected == this)
            {
                Radio.Connected = null;
            }
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            string text = Encoding.UTF8.GetString(characteristic.GetValue()).Replace("\r", "\\r").Replace("\n", "\\n").Replace("\0", "\\0");
            // No OnCharacteristicWrite callback follows, and a pending descriptor write does not
            // hold this back. Android reports each characteristic write through the callback and
            // takes one request at a time.
            Launcher.Print(Device.Name + " received " + characteristic.Uuid + " \"" + text + "\"");
            return true;
        }
    }

    public abstract class BluetoothGattCallback
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
        }

        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
        }

        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
        }

        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
        }

        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
        }

        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
        }
    }

    public class BluetoothGattService
    {
        readonly List<BluetoothGattCharacteristic> characteristics;

        internal BluetoothGattService(UUID uuid, List<BluetoothGattCharacteristic> characteristics)
        {
            Uuid = uuid;
            this.characteristics = characteristics;
        }

        public UUID Uuid { get; }

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid)
        {
            return characteristics.Find(c => c.Uuid.Equals(uuid));
        }
    }

    public class BluetoothGattCharacteristic
    {
        readonly BluetoothGattDescriptor config = new BluetoothGattDescriptor(Radio.ClientCharacteristicConfig);
        byte[] value = new byte[0];

        internal BluetoothGattCharacteristic(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        /// <summary>
        /// Set by SetCharacteristicNotification: the app hears this characteristic's notifications.
        /// </summary>
        internal bool Listening;

        public BluetoothGattDescriptor GetDescriptor(UUID uuid)
        {
            // Every characteristic here has only the 2902 descriptor, so any other UUID gives
            // null; on Android a characteristic has the descriptors the peripheral reports in
            // discovery.
            return config.Uuid.Equals(uuid) ? config : null;
        }

        public byte[] GetValue()
        {
            return value;
        }

        public bool SetValue(byte[] value)
        {
            this.value = value;
            return true;
        }

        public bool SetValue(string value)
        {
            return SetValue(Encoding.UTF8.GetBytes(value));
        }
    }

    public class BluetoothGattDescriptor
    {
        internal BluetoothGattDescriptor(UUID uuid)
        {
            Uuid = uuid;
        }

        public static IList<byte> EnableNotificationValue
        {
            get { return new byte[] { 1, 0 }; }
        }

        public UUID Uuid { get; }

        internal byte[] Value = new byte[0];

        /// <summary>
        /// What the peripheral holds, from the last WriteDescriptor.
        /// </summary>
        internal byte[] Written = new byte[0];

        public bool SetValue(byte[] value)
        {
            Value = value;
            return true;
        }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanMode
    {
        Balanced = 1
    }

    public enum ScanCallbackType
    {
        AllMatches = 1
    }

    public abstract class ScanCallback
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
        }
    }

    public class ScanResult
    {
        internal ScanResult(BluetoothDevice device)
        {
            Device = device;
        }

        public BluetoothDevice Device { get; }
    }

    public class ScanFilter
    {
        internal string DeviceName;

        public class Builder
        {
            readonly ScanFilter filter = new ScanFilter();

            public Builder SetDeviceName(string deviceName)
            {
                filter.DeviceName = deviceName;
                return this;
            }

            public ScanFilter Build()
            {
                return filter;
            }
        }
    }

    public class ScanSettings
    {
        public class Builder
        {
            public Builder SetScanMode(ScanMode scanMode)
            {
                // The scan mode is ignored and the built settings carry nothing, unlike Android,
                // where it sets the scan's power use and latency.
                return this;
            }

            public ScanSettings Build()
            {
                return new ScanSettings();
            }
        }
    }

    public class BluetoothLeScanner
    {
        /// <summary>
        /// Reports each advertiser in range, and each that comes into range later, until StopScan.
        /// </summary>
        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            Radio.Scan = callback;
            // A null filter list makes Report throw once an advertiser is reported, and an empty
            // list lets no advertiser through; Android reports every advertiser in both cases. The
            // settings are ignored.
            Radio.Filters = filters;
            foreach (BluetoothDevice device in Radio.Advertisers.ToList())
            {
                Radio.Report(device);
            }
        }

        public void StopScan(ScanCallback callback)
        {
            if (Radio.Scan == callback)
            {
                Radio.Scan = null;
            }
        }
    }
}

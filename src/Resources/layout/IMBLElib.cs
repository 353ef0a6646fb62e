/*
 * Finds a BLE device whose name contains "IMBLE", connects to it over GATT, and turns its
 * notifications into per-channel band values for the graphs. BLESearch starts a scan with this
 * object as the scan callback. The first matching result stops the scan and connects through a
 * LocalGattCallback, which discovers services, turns on notifications and parses each notification
 * into the shared FFTData objects. Each parsed channel also updates a per-band peak count, and a
 * caller-supplied action is posted to a view to ask for a redraw. While capture is on, the capture
 * command is written again every 100 notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Bluetooth;
using Java.Util;
using Android.Widget;
using System.Timers;
using Android.Content;
using Android.Views;

using Android.Graphics;

using Android.Bluetooth.LE;

// IMBLE BLE API

namespace Ixnovel.Resources.layout
{
    public class IMBLElib: ScanCallback
    {
        Context context;
        LocalGattCallback gattCallback;

        BluetoothLeScanner bluetoothLeScanner;
        BluetoothDevice bleDevice;

        FFTData[] fftDatas;
        FFTData[] fftAvgs;

        static IMBLElib singleton;
        static public IMBLElib GetInstance(Context _context)
        {
            // A call with a different context replaces the instance, giving fresh data objects and
            // a callback with no GATT connection. A call with the same context returns the
            // existing instance, so its data and connection carry over.
            if (singleton == null || singleton.context != _context)
            {
                singleton = new IMBLElib(_context);
            }
            return singleton;
        }

        String filterString = "";

        //--------------------------------------------
        // コンストラクタ
        IMBLElib(Context _context)
        {
            context = _context;

            // There are two channels, index 0 and 1. The live values and peak counts are created
            // once here and handed to the GATT callback, which writes into the same objects the
            // views read.
            fftDatas = new FFTData[2];
            fftDatas[0] = new FFTData();
            fftDatas[1] = new FFTData();

            fftAvgs = new FFTData[2];
            fftAvgs[0] = new FFTData();
            fftAvgs[1] = new FFTData();

            gattCallback = new LocalGattCallback();
            gattCallback.SetFFTDatas(fftDatas);
            gattCallback.SetFFTAvgs(fftAvgs);
        }

        //--------------------------------------------
        // コールバックを設定する
        public void SetCallback(Action act, View view)
        {
            gattCallback.SetCallback(act, view);
        }

        //--------------------------------------------
        // FFTデータを取得する
        public FFTData GetFFTData(int ch)
        {
            return fftDatas[ch];
        }

        //--------------------------------------------
        // FFTデータの平均化した値を取得する
        public FFTData GetFFTAvgs(int ch)
        {
            return fftAvgs[ch];
        }

        //--------------------------------------------
        // キャプチャを開始する
        public void CaptureStart()
        {
            gattCallback.CaptureStart();
        }

        //--------------------------------------------
        // キャプチャを停止する
        public void CaptureStop()
        {
            gattCallback.CaptureStop();
        }

        //--------------------------------------------
        // データを初期化する
        public void DataClear()
        {
            // Zeroes values and peak counts in place, so the views and the GATT callback keep
            // working on the same objects.
            foreach (FFTData fft in fftDatas)
            {
                fft.Clear();
            }

            foreach (FFTData fft in fftAvgs)
            {
                fft.Clear();
            }
        }

        //--------------------------------------------
        // BLEを検索してIMBLEデバイスに接続する
        public bool BLESearch()
        {
            // Returns false when the Bluetooth service, the adapter or the LE scanner is missing.
            // True only means the scan has started; the connection follows in OnScanResult.
            BluetoothManager manager = (BluetoothManager)context.GetSystemService(Context.BluetoothService);
            if(manager == null)
            {
                return false;
            }

            BluetoothAdapter adapter = manager.Adapter;
            if (adapter == null)
            {
                return false;
            }

            bluetoothLeScanner = adapter.BluetoothLeScanner;
            if (bluetoothLeScanner == null)
            {
                // BLEが有効になっていない場合はエラーダイアログを表示する。
                Toast.MakeText(context, context.GetString(Resource.String.ErrorBLENotFound), ToastLength.Long).Show();
                return false;
            }

            filterString = "IMBLE";
            // Clearing the found device lets OnScanResult accept a new match for this search.
            bleDevice = null;

            List<ScanFilter>filters = new List<ScanFilter>();
            ScanFilter filter = new ScanFilter.Builder().SetDeviceName(null).Build();
            filters.Add(filter);

            ScanSettings settings = new ScanSettings.Builder()
                .SetScanMode(Android.Bluetooth.LE.ScanMode.Balanced)
                .Build();

            // Results arrive in OnScanResult on this object, which stays subscribed until a match
            // stops the scan.
            bluetoothLeScanner.StartScan(filters, settings, this);
            return true;
        }

        public override void OnScanResult([Android.Runtime.GeneratedEnum]ScanCallbackType callbackType, ScanResult result)
        {
            base.OnScanResult(callbackType, result);
            // Once a device has been taken, later results of the same scan are ignored.
            if (bleDevice != null)
            {
                return;
            }

            // Devices that report no name can't match and are skipped.
            if(result.Device == null || result.Device.Name == null)
            {
                return;
            }
            System.Diagnostics.Debug.WriteLine("[" + result.Device.Name + "]" + result.Device.Name.Contains(filterString));

            // The match is an ordinal, case-sensitive substring test, so any name containing the
            // filter string is taken.
            if (result.Device.Name.Contains(filterString))
            {
                bleDevice = result.Device;
                // BLEデバイスを見つけたので検索を停止する
                bluetoothLeScanner.StopScan(this);

                if (bleDevice != null)
                {
                    // Connects with autoConnect off, so the attempt fails rather than waiting if
                    // the device goes out of range. A connection from an earlier search is closed
                    // first.
                    if (gattCallback.blueGatt != null)
                    {
                        gattCallback.blueGatt.Close();
                    }
                    // The returned GATT object is stored at once so CaptureStart and CaptureStop
                    // can write through it; OnConnectionStateChange stores it again on connect.
                    gattCallback.blueGatt = bleDevice.ConnectGatt(context, false, gattCallback);
                    gattCallback.blueGatt.Connect();

                    // This toast appears once the connection has been requested, before any
                    // connected state is reported.
                    Toast.MakeText(context, context.GetString(Resource.String.TextIMBLEConnection), ToastLength.Long).Show();
                }
                else
                {
                    Toast.MakeText(context, context.GetString(Resource.String.ErrorIMBLENotFound), ToastLength.Long).Show();
                }
            } 
        }

        //--------------------------------------------
        // デバイスのコールバックを処理する
        public class LocalGattCallback : BluetoothGattCallback
        {
            /// <summary>
            /// SetCallback sets both of these, and both must be non-null for redraw requests to be
            /// posted.
            /// </summary>
            View targetView;
            Action callback;

            // UUIDは本来BluetoothGattクラスを継承したクラスにプロパティを追加して取得する物だが、
            // 通信が増えると面倒なのでここに直書きする。
            static Java.Util.UUID SERVICE_IMBLE_UUID = Java.Util.UUID.FromString("ada99a7f-888b-4e9f-8080-07ddc240f3ce");
            static Java.Util.UUID SERVICE_DEVICE_INFO_UUID = Java.Util.UUID.FromString("0000180a-0000-1000-8000-00805f9b34fb");
            static Java.Util.UUID CHAR_READ_UUID = Java.Util.UUID.FromString("ada99a7f-888b-4e9f-8081-07ddc240f3ce");
            static Java.Util.UUID CHAR_WRITE_UUID = Java.Util.UUID.FromString("ada99a7f-888b-4e9f-8082-07ddc240f3ce");
            static Java.Util.UUID CLIENT_CHARACTERISTIC_CONFIG_UUID = Java.Util.UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

            bool flgCaptureing; // trueだとキャプチャ要求を送信する
            int cntCapture; // キャプチャ要求の送信数を数える
            public BluetoothGatt blueGatt;
            BluetoothGattCharacteristic chrRead;
            BluetoothGattCharacteristic chrWrite;
            /// <summary>
            /// Holds a notification descriptor whose write was refused, until the next
            /// OnDescriptorWrite sends it.
            /// </summary>
            BluetoothGattDescriptor descPending;

            FFTData[] fftDatas;
            FFTData[] fftAvgs;
            public LocalGattCallback()
            {
                blueGatt = null;
                chrRead = null;
                chrWrite = null;
            }

            public void SetCallback(Action act, View view)
            {
                callback = act;
                targetView = view;
            }

            public void SetFFTDatas(FFTData[] data)
            {
                fftDatas = data;
            }

            public void SetFFTAvgs(FFTData[] data)
            {
                fftAvgs = data;
            }

            public override void OnConnectionStateChange(BluetoothGatt gatt, [Android.Runtime.GeneratedEnum]GattStatus status, [Android.Runtime.GeneratedEnum]ProfileState newState)
            {
                base.OnConnectionStateChange(gatt, status, newState);
                // Only the connected state is handled. On disconnect, the stored GATT object and
                // characteristics are left as they were.
                if (newState == ProfileState.Connected)
                {
                    blueGatt = gatt;

                    // Clearing the characteristics means CaptureStart and CaptureStop return false
                    // until service discovery stores them again.
                    chrRead = null;
                    chrWrite = null;

                    if (blueGatt != null)
                    {
                        blueGatt.DiscoverServices();
                    }
                }
            }

            public override void OnServicesDiscovered(BluetoothGatt gatt, [Android.Runtime.GeneratedEnum]GattStatus status)
            {
                base.OnServicesDiscovered(gatt, status);

                // Without this service nothing is stored, so no capture command can be written.
                BluetoothGattService service_imble = gatt.GetService(SERVICE_IMBLE_UUID);
                if (service_imble != null)
                {
                    // 転送用のキャラクタリスティックを取得し、メンバ変数に保持する
                    BluetoothGattCharacteristic chr0 = service_imble.GetCharacteristic(CHAR_WRITE_UUID);
                    // The write characteristic also has notifications enabled. GATT takes one
                    // request at a time, so a descriptor write refused while the first is pending
                    // waits for OnDescriptorWrite.
                    if (chr0 != null)
                    {
                        chrWrite = chr0;
                        gatt.SetCharacteristicNotification(chr0, true);

                        BluetoothGattDescriptor desc0 = chr0.GetDescriptor(CLIENT_CHARACTERISTIC_CONFIG_UUID);
                        if (desc0 != null)
                        {
                            byte[] value0 = BluetoothGattDescriptor.EnableNotificationValue.ToArray();
                            desc0.SetValue(value0);
                            gatt.WriteDescriptor(desc0);
                        }
                    }

                    BluetoothGattCharacteristic chr1 = service_imble.GetCharacteristic(CHAR_READ_UUID);
                    if (chr1 != null)
                    {
                        // The read characteristic is kept here, but OnCharacteristicChanged
                        // recognises its notifications by UUID.
                        chrRead = chr1;
                        gatt.SetCharacteristicNotification(chr1, true);

                        BluetoothGattDescriptor desc1 = chr1.GetDescriptor(CLIENT_CHARACTERISTIC_CONFIG_UUID);
                        if (desc1 != null)
                        {
                            byte[] value1 = BluetoothGattDescriptor.EnableNotificationValue.ToArray();
                            desc1.SetValue(value1);
                            if (!gatt.WriteDescriptor(desc1))
                            {
                                descPending = desc1;
                            }
                        }
                    }

                }
            }

            public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [Android.Runtime.GeneratedEnum]GattStatus status)
            {
                base.OnDescriptorWrite(gatt, descriptor, status);
                // The pending descriptor is cleared before the retry, so it is sent at most once
                // more, and a second refusal is not kept.
                if (descPending != null)
                {
                    BluetoothGattDescriptor desc = descPending;
                    descPending = null;
                    gatt.WriteDescriptor(desc);
                }
            }

            public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [Android.Runtime.GeneratedEnum]GattStatus status)
            {
                base.OnCharacteristicRead(gatt, characteristic, status);
            }

            public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [Android.Runtime.GeneratedEnum]GattStatus status)
            {
                base.OnCharacteristicWrite(gatt, characteristic, status);
            }

            public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
            {
                base.OnCharacteristicChanged(gatt, characteristic);

                // Only notifications from the read characteristic are parsed. The byte at index 4
                // and the position of the colon choose between the two layouts.
                if (CHAR_READ_UUID.Equals(characteristic.Uuid))
                {
                    byte[] v = characteristic.GetValue();

                    if (v[4] == 'A' && v[5] == ':')
                    {
                        // 2chの場合
                        for (int ch = 0; ch != 2; ch++)
                        {
                            // In the two-channel layout, channel 0 has a multiplier byte at index
                            // 6 and values at 7 to 11, and channel 1 is shifted by 7, with the
                            // multiplier at 13 and values at 14 to 18. Each value is the byte
                            // times one plus the multiplier, so byte 20 with multiplier byte 3
                            // gives 80. Only slots 0 to 4 are written.
                            int offset = ch * 7;
                            int multi = 1 + v[6 + offset];

                            for (int i = 0; i < 5; i++)
                            {
                                fftDatas[ch].SetValue(i, v[7 + offset + i] * multi);
                            }
                            // Accum counts which band holds the peak, and ReadAccum copies those
                            // counts into the matching averages object.
                            fftDatas[ch].Accum();
                            fftDatas[ch].ReadAccum(fftAvgs[ch]);

                            if (targetView != null && callback != null)
                            {
                                // Posting runs the action on the UI thread. It is posted once per
                                // channel, so a two-channel packet asks for two redraws.
                                targetView.Post(callback);
                            }
                        }
                    }
                    else if (v[4] == 'A' && v[6] == ':')
                    {
                        // 1chの場合
                        int multi = v[7];
                        // The byte after 'A' picks the channel: '2' gives channel 1 and any other
                        // value gives channel 0. Here the multiplier byte is used as is, without
                        // adding one, and seven values are read from index 8 to 14.
                        int ch = (v[5] - '1') == 1 ? 1 : 0;

                        for (int i = 0; i < 7; i++)
                        {
                            fftDatas[ch].SetValue(i, v[8 + i] * multi);
                        }
                        fftDatas[ch].Accum();
                        fftDatas[ch].ReadAccum(fftAvgs[ch]);

                        if (targetView != null && callback != null)
                        {
                            targetView.Post(callback);
                        }
                    }

                    // FFT要求待機フェイズの処理
                    if (flgCaptureing && ((++cntCapture % 100) == 0))
                    {
                        // 要求を送信する。
                        if(blueGatt != null && chrWrite != null)
                        {
                            // The counter only increases while capture is on, and neither
                            // CaptureStart nor CaptureStop resets it, so the command goes out on
                            // every hundredth notification counted during capture, across stops
                            // and starts.
                            chrWrite.SetValue("0000C:5\r\n\0");
                            blueGatt.WriteCharacteristic(chrWrite);
                        }
                    }
                }
            }

            //--------------------------------------------
            // キャプチャを開始する
            public bool CaptureStart()
            {
                // The flag is set before the connection check, so a start pressed before
                // connection still turns on the periodic resend once notifications arrive. The
                // return value only says whether the write was started.
                flgCaptureing = true;
                if (blueGatt == null || chrWrite == null)
                {
                    return false;
                }

                chrWrite.SetValue("0000C:5\r\n\0");
                return blueGatt.WriteCharacteristic(chrWrite);
            }

            //--------------------------------------------
            // キャプチャを停止する
            public bool CaptureStop()
            {
                // Clearing the flag stops the periodic resend even when no write can be sent.
                flgCaptureing = false;
                if (blueGatt == null || chrWrite == null)
                {
                    return false;
                }

                chrWrite.SetValue("0000C:0\r\n\0");
                return blueGatt.WriteCharacteristic(chrWrite);
            }
        }
    }

    /// <summary>
    /// Holds ten integer band slots and, for each slot, a count of how often it held the peak.
    /// </summary>
    public class FFTData
    {
        const int maxindex = 10;
        int[] datas;
        double[] accum;

        public FFTData()
        {
            datas = new int[maxindex];
            accum = new double[maxindex];
        }

        //--------------------------------------------
        // ゲッタ/セッタ
        public void SetValue(int index, int value)
        {
            // The index must be 0 to 9; any other index throws IndexOutOfRangeException.
            datas[index] = value;
        }

        public int GetValue(int index)
        {
            return datas[index];
        }

        //--------------------------------------------
        // ロジックメソッド

        // データを初期化する
        public void Clear()
        {
            for (int i = 0; i < maxindex; i++)
            {
                datas[i] = 0;
                accum[i] = 0;
            }
        }

        // データを累積する
        public void Accum()
        {
            // Finds the first slot with the largest positive value and adds one to its count. With
            // values 0, 5, 9, 9, slot 2 wins because the comparison is strict. If no slot is above
            // zero, nothing is counted.
            int max = 0;
            int max_idx = -1;

            for (int i = 0; i < maxindex; i++)
            {
                if(max < datas[i])
                {
                    max = datas[i];
                    max_idx = i;
                }
            }

            if(0 <= max_idx)
            {
                accum[max_idx] += 1;
            }
        }

        // 内部の累積データをResに転送する。
        public void ReadAccum(FFTData res)
        {
            for(int i = 0; i < maxindex; i++)
            {
                // Copies the counts, not an average, as integers into res's value slots, and
                // leaves res's own counts untouched.
                res.SetValue(i, Convert.ToInt32(accum[i]));
            }
        }
    }

}

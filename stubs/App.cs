// Stands in for Android's application, activity and context API (Android.App, Android.Content,
// Android.OS, Android.Runtime): just the members the app calls, run by the launcher.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
    }

    public class Application
    {
        /// <summary>
        /// The application context, set by the launcher when it starts the app.
        /// </summary>
        public static Context Context { get; internal set; }
    }

    public class Window
    {
        public View DecorView { get; internal set; }
    }

    public class Activity : Context
    {
        internal readonly List<View> views = new List<View>();

        public Activity()
        {
            Window = new Window();
            Window.DecorView = new View(this, null);
        }

        public Window Window { get; }

        /// <summary>
        /// What the launcher calls to start the activity.
        /// </summary>
        internal void Create()
        {
            OnCreate(null);
            OnPostCreate(null);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        /// <summary>
        /// Inflates Resources/layout/NAME.axml: each element in document order becomes a view,
        /// a plain name from Android.Widget, a dotted name one of the app's own classes.
        /// </summary>
        public void SetContentView(int layoutResID)
        {
            string name = Launcher.ResourceName("Layout", layoutResID);
            XDocument layout = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".axml"));
            foreach (XElement element in layout.Root.DescendantsAndSelf())
            {
                string typeName = element.Name.LocalName.Contains('.') ? element.Name.LocalName : "Android.Widget." + element.Name.LocalName;
                Type type = typeof(Activity).Assembly.GetType(typeName, true);
                views.Add((View)Activator.CreateInstance(type, this, new XmlAttributeSet(element)));
            }
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)views.Find(v => v.Id == id);
        }

        class XmlAttributeSet : IAttributeSet
        {
            readonly XElement element;

            public XmlAttributeSet(XElement element)
            {
                this.element = element;
            }

            public string GetAttributeValue(string namespaceURI, string name)
            {
                return (string)element.Attribute(XName.Get(name, namespaceURI));
            }
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string BluetoothService = "bluetooth";

        public object GetSystemService(string name)
        {
            return name == BluetoothService ? Radio.Manager : null;
        }

        /// <summary>
        /// The text of the Resource.String field with this value, from Resources/values/Strings.xml.
        /// </summary>
        public string GetString(int resId)
        {
            string name = Launcher.ResourceName("String", resId);
            XDocument strings = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "values", "Strings.xml"));
            foreach (XElement element in strings.Root.Elements("string"))
            {
                if ((string)element.Attribute("name") == name)
                {
                    return element.Value;
                }
            }
            throw new KeyNotFoundException("no string " + name);
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration
    {
    }
}

namespace Android.Content.PM
{
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

// Stands in for the phone: starts the app's MainLauncher activity, prints its screen and what its
// views draw, and turns each line of input into a tap, a gesture or a Bluetooth radio event.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static class Launcher
    {
        public const int ScreenWidth = 480;
        public const int ScreenHeight = 800;
        internal const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

        static TextWriter output;
        static Type resource;
        static Activity activity;
        static readonly Queue<Action> uiQueue = new Queue<Action>();
        static readonly List<View> invalidated = new List<View>();
        // Milliseconds, for the times of touch events; each command moves it on by a second.
        static long clock;

        public static void Main()
        {
            Run(Console.In, Console.Out);
        }

        public static void Run(TextReader input, TextWriter writer)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            output = writer;
            uiQueue.Clear();
            invalidated.Clear();
            Radio.Reset();

            Type main = typeof(Launcher).Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            resource = main.Assembly.GetType(main.Namespace + ".Resource");
            Application.Context = new Context();
            activity = (Activity)Activator.CreateInstance(main);
            // Only OnCreate and then OnPostCreate run, each with a null bundle; there is no
            // OnStart or OnResume as on Android.
            activity.Create();
            foreach (View view in activity.views)
            {
                string text = view is TextView textView ? " \"" + textView.Text + "\"" : "";
                Print(view.GetType().Name + " " + ResourceName("Id", view.Id) + text);
            }
            invalidated.AddRange(activity.views);
            Settle();

            string line;
            while ((line = input.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                clock += 1000;
                Handle(words, line);
                Settle();
            }
        }

        static void Handle(string[] words, string line)
        {
            switch (words[0])
            {
                case "advertise":
                    Radio.Advertise(words[1] == "-" ? null : words[1], words[2], words.Skip(3));
                    return;
                case "bluetooth" when words[1] == "on" || words[1] == "off":
                    Radio.On = words[1] == "on";
                    return;
                case "notify":
                    Radio.Notify(words[1], Convert.FromHexString(string.Concat(words.Skip(2))));
                    return;
                case "tap":
                case "doubletap":
                case "pinch":
                    break;
                default:
                    Print("unknown command: " + line);
                    return;
            }

            FieldInfo id = resource.GetNestedType("Id").GetField(words[1]);
            View view = id == null ? null : activity.FindViewById<View>((int)id.GetValue(null));
            if (view == null)
            {
                Print("no view " + words[1]);
                return;
            }
            Rect rect = new Rect();
            view.GetLocalVisibleRect(rect);
            float x = rect.Width() / 2f;
            float y = rect.Height() / 2f;
            switch (words[0])
            {
                case "tap":
                    // A tap here raises only the Click event and no touch events reach
                    // OnTouchEvent, unlike a real tap, where the touch events come first and lead
                    // to the click.
                    view.PerformClick();
                    break;
                case "doubletap":
                    view.OnTouchEvent(new MotionEvent(MotionEventActions.Down, clock, x, y));
                    view.OnTouchEvent(new MotionEvent(MotionEventActions.Up, clock + 50, x, y));
                    view.OnTouchEvent(new MotionEvent(MotionEventActions.Down, clock + 100, x, y));
                    view.OnTouchEvent(new MotionEvent(MotionEventActions.Up, clock + 150, x, y));
                    break;
                case "pinch":
                    // Two fingers 100 pixels apart about the centre; one move makes it 100 × FACTOR.
                    float half = 50;
                    float spread = half * float.Parse(words[2], CultureInfo.InvariantCulture);
                    view.OnTouchEvent(new MotionEvent(MotionEventActions.Down, clock, x - half, y));
                    view.OnTouchEvent(new MotionEvent(MotionEventActions.PointerDown, clock + 10, x - half, y, x + half, y));
                    view.OnTouchEvent(new MotionEvent(MotionEventActions.Move, clock + 20, x - spread, y, x + spread, y));
                    view.OnTouchEvent(new MotionEvent(MotionEventActions.PointerUp, clock + 30, x - spread, y, x + spread, y));
                    view.OnTouchEvent(new MotionEvent(MotionEventActions.Up, clock + 40, x - spread, y));
                    break;
            }
        }

        /// <summary>
        /// Runs the UI queue, then draws each view invalidated since, in layout order.
        /// </summary>
        static void Settle()
        {
            while (uiQueue.Count > 0)
            {
                uiQueue.Dequeue()();
            }
            foreach (View view in activity.views.Where(invalidated.Contains))
            {
                Canvas canvas = new Canvas();
                view.Draw(canvas);
                if (canvas.Calls.Count > 0)
                {
                    Print("draw " + ResourceName("Id", view.Id));
                    foreach (string call in canvas.Calls)
                    {
                        Print("  " + call);
                    }
                }
            }
            invalidated.Clear();
        }

        internal static void Print(string line)
        {
            output.WriteLine(line);
        }

        internal static void Post(Action action)
        {
            uiQueue.Enqueue(action);
        }

        internal static void Invalidate(View view)
        {
            if (!invalidated.Contains(view))
            {
                invalidated.Add(view);
            }
        }

        /// <summary>
        /// The value of the app's Resource.KIND.NAME, where KIND is Id, Layout or String.
        /// </summary>
        internal static int ResourceId(string kind, string name)
        {
            return (int)resource.GetNestedType(kind).GetField(name).GetValue(null);
        }

        internal static string ResourceName(string kind, int id)
        {
            return resource.GetNestedType(kind).GetFields().First(f => (int)f.GetValue(null) == id).Name;
        }

        /// <summary>
        /// A layout size: "Ndp" is N pixels, match_parent the screen's size, anything else 0.
        /// </summary>
        internal static int Size(string value, int screen)
        {
            if (value == "match_parent")
            {
                return screen;
            }
            // Android would scale dp by the display density and measure wrap_content from the
            // view's content; neither happens here.
            return value != null && value.EndsWith("dp") ? int.Parse(value.Substring(0, value.Length - 2)) : 0;
        }
    }
}

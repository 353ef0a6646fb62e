// Stands in for Android's widgets (Android.Widget): the views the layout names, and Toast, which
// prints its text.
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class LinearLayout : View
    {
        public LinearLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            // Only values that start with "@string/" are looked up; any other text, including
            // other resource references that Android would resolve, is kept as written.
            string text = attrs.GetAttributeValue(Launcher.AndroidNamespace, "text");
            if (text != null && text.StartsWith("@string/"))
            {
                text = context.GetString(Launcher.ResourceId("String", text.Substring("@string/".Length)));
            }
            Text = text;
        }

        public string Text { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Context and duration are ignored here; Android's Toast keeps the duration to choose how
        /// long its text stays on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        /// <summary>
        /// Prints the text after "toast: " where Android shows a popup on the screen, and nothing
        /// goes away after the duration.
        /// </summary>
        public void Show()
        {
            Launcher.Print("toast: " + text);
        }
    }
}

// Stands in for Android's graphics (Android.Graphics): a Canvas that records each call as one
// line of text, with the numbers, the paint's colour name and the text.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Android.Graphics
{
    public struct Color
    {
        /// <summary>
        /// A colour here is only its name, with no ARGB value as Android's Color has.
        /// </summary>
        readonly string name;

        Color(string name)
        {
            this.name = name;
        }

        public static Color Black { get { return new Color("Black"); } }
        public static Color Gray { get { return new Color("Gray"); } }
        public static Color Blue { get { return new Color("Blue"); } }
        public static Color Aqua { get { return new Color("Aqua"); } }
        public static Color Green { get { return new Color("Green"); } }
        public static Color Yellow { get { return new Color("Yellow"); } }
        public static Color Magenta { get { return new Color("Magenta"); } }
        public static Color Red { get { return new Color("Red"); } }

        public override string ToString()
        {
            return name;
        }
    }

    public class Paint
    {
        public enum Align
        {
            Left,
            Center,
            Right
        }

        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; }
        public Align TextAlign { get; set; }
    }

    public class Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public int Width()
        {
            return Right - Left;
        }

        public int Height()
        {
            return Bottom - Top;
        }
    }

    public class RectF
    {
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;

        public RectF(Rect r)
        {
            Left = r.Left;
            Top = r.Top;
            Right = r.Right;
            Bottom = r.Bottom;
        }
    }

    public class Canvas
    {
        internal readonly List<string> Calls = new List<string>();

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            Record("DrawLine", paint, null, startX, startY, stopX, stopY);
        }

        public void DrawRect(float left, float top, float right, float bottom, Paint paint)
        {
            Record("DrawRect", paint, null, left, top, right, bottom);
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            Record("DrawText", paint, text, x, y);
        }

        public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint)
        {
            // useCenter is not recorded, so a filled wedge and a bare arc give the same line; on
            // Android it decides whether the centre is drawn in.
            Record("DrawArc", paint, null, oval.Left, oval.Top, oval.Right, oval.Bottom, startAngle, sweepAngle);
        }

        void Record(string call, Paint paint, string text, params float[] numbers)
        {
            string line = call + " " + string.Join(" ", numbers.Select(n => n.ToString("0.##", CultureInfo.InvariantCulture))) + " " + paint.Color;
            Calls.Add(text == null ? line : line + " \"" + text + "\"");
        }
    }
}

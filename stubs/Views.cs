// Stands in for Android's views and touch API (Android.Views, Android.Util): view sizes from the
// layout, invalidation and posting through the launcher, and the two gesture detectors.
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceURI, string name);
    }
}

namespace Android.Views
{
    public class View
    {
        int width;
        int height;

        public View(Context context, IAttributeSet attrs)
            : this(context, attrs, 0)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyle)
        {
            if (attrs != null)
            {
                string id = attrs.GetAttributeValue(Launcher.AndroidNamespace, "id");
                if (id != null)
                {
                    Id = Launcher.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
                }
                width = Launcher.Size(attrs.GetAttributeValue(Launcher.AndroidNamespace, "layout_width"), Launcher.ScreenWidth);
                height = Launcher.Size(attrs.GetAttributeValue(Launcher.AndroidNamespace, "layout_height"), Launcher.ScreenHeight);
            }
        }

        public int Id { get; set; }

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool GetLocalVisibleRect(Rect r)
        {
            // The rectangle is always the layout size at the origin, whether or not the view is on
            // screen, since views here are never measured or laid out.
            r.Left = 0;
            r.Top = 0;
            r.Right = width;
            r.Bottom = height;
            return true;
        }

        public virtual void Draw(Canvas canvas)
        {
        }

        /// <summary>
        /// The launcher draws the view again once the current input line is handled.
        /// </summary>
        public void Invalidate()
        {
            Launcher.Invalidate(this);
        }

        public bool Post(Action action)
        {
            Launcher.Post(action);
            return true;
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        PointerDown = 5,
        PointerUp = 6
    }

    public class MotionEvent
    {
        readonly float[] points;

        /// <summary>
        /// points holds x and y of each pointer in turn.
        /// </summary>
        internal MotionEvent(MotionEventActions action, long eventTime, params float[] points)
        {
            Action = action;
            EventTime = eventTime;
            this.points = points;
        }

        public MotionEventActions Action { get; }

        public long EventTime { get; }

        public int PointerCount
        {
            get { return points.Length / 2; }
        }

        public float GetX(int pointerIndex)
        {
            return points[pointerIndex * 2];
        }

        public float GetY(int pointerIndex)
        {
            return points[pointerIndex * 2 + 1];
        }
    }

    public class GestureDetector
    {
        const long DoubleTapTimeout = 300;

        readonly SimpleOnGestureListener listener;
        long? lastDownTime;

        public GestureDetector(Context context, SimpleOnGestureListener listener)
        {
            this.listener = listener;
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action != MotionEventActions.Down)
            {
                return false;
            }
            // Only the gap between two Down events counts, up to 300 ms; Android's detector times
            // from the first Up and also checks how far apart the taps are.
            if (lastDownTime.HasValue && e.EventTime - lastDownTime.Value <= DoubleTapTimeout)
            {
                lastDownTime = null;
                return listener.OnDoubleTap(e);
            }
            lastDownTime = e.EventTime;
            return false;
        }

        public class SimpleOnGestureListener
        {
            public virtual bool OnDoubleTap(MotionEvent e)
            {
                return false;
            }
        }
    }

    public class ScaleGestureDetector
    {
        readonly SimpleOnScaleGestureListener listener;
        // The distance between the two pointers at the last event; 0 while no scale is under way.
        float span;

        public ScaleGestureDetector(Context context, SimpleOnScaleGestureListener listener)
        {
            this.listener = listener;
        }

        public float ScaleFactor { get; private set; } = 1;

        public bool OnTouchEvent(MotionEvent e)
        {
            if (e.PointerCount < 2)
            {
                return true;
            }
            float newSpan = MathF.Sqrt(MathF.Pow(e.GetX(1) - e.GetX(0), 2) + MathF.Pow(e.GetY(1) - e.GetY(0), 2));
            switch (e.Action)
            {
                case MotionEventActions.PointerDown:
                    span = newSpan;
                    break;
                case MotionEventActions.Move:
                    if (0 < span)
                    {
                        ScaleFactor = newSpan / span;
                        // OnScale's return value is ignored and there is no OnScaleBegin call; on
                        // Android the span is kept from the last accepted event while OnScale
                        // returns false.
                        listener.OnScale(this);
                    }
                    span = newSpan;
                    break;
                case MotionEventActions.PointerUp:
                    if (0 < span)
                    {
                        listener.OnScaleEnd(this);
                    }
                    span = 0;
                    break;
            }
            return true;
        }

        public class SimpleOnScaleGestureListener
        {
            public virtual bool OnScale(ScaleGestureDetector detector)
            {
                return false;
            }

            public virtual void OnScaleEnd(ScaleGestureDetector detector)
            {
            }
        }
    }
}

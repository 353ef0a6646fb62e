/*
 * Draws one channel's band values as a bar chart or a pie chart, and turns touch gestures into
 * range and style changes. Draw reads the FFTData object each time it runs, so any invalidation
 * shows the newest values. A pinch asks the owning activity for a new vertical range, which
 * SetDrawRange clamps and turns into a grid step. A double tap flips the style field between the
 * two charts. SetFFTData and SetDrawRange must be called before drawing, and SetParent before any
 * pinch.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Util;
using Android.Content;
using Android.Views;

namespace Ixnovel.Resources.layout
{
    public class GrpView : View
    {
        public enum grpStyle
        {
            verticalBar = 0,
            pie = 1
        }


        private GestureDetector _touchDetector;
        private GrpTouchListener _touchListener;

        private ScaleGestureDetector _scaleDetector;
        private GrpScaleListener _scaleListener;

        MainActivity _parent;

        /// <summary>
        /// Raw band values are divided by this factor for display, so a raw 250 is shown as 25.0.
        /// </summary>
        static double _rateMicroVolt = 10;
        public grpStyle style = grpStyle.verticalBar;

        FFTData fftData;
        int _maxVolt = 100;
        /// <summary>
        /// This is the grid spacing. Only SetDrawRange sets it, and the bar chart's grid loop steps
        /// by it.
        /// </summary>
        int _voltStep;

        /// <summary>
        /// One label per band index. Index 0 is never drawn, since both charts start at index 1.
        /// </summary>
        string[] names =
        {
            "\x03B4", "\x03B8", "S\x03B1", "M\x03B1", "F\x03B1", "\x03B2", "7.8Hz"
        }; 

        Color[] colors =
        {
            Color.Gray, Color.Blue, Color.Aqua, Color.Green, Color.Yellow, Color.Magenta, Color.Red
        };

        public GrpView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize(context);
        }

        public GrpView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// Each listener gets this view before its detector is built, because the listener
        /// callbacks act on it.
        /// </summary>
        private void Initialize(Context context)
        {
            _scaleListener = new GrpScaleListener();
            _scaleListener.SetView(this);
            _scaleDetector = new ScaleGestureDetector(context, _scaleListener);

            _touchListener = new GrpTouchListener();
            _touchListener.SetView(this);
            _touchDetector = new GestureDetector(context, _touchListener);
        }

        public void SetParent(MainActivity parent)
        {
            _parent = parent;
        }

        public MainActivity GetParent()
        {
            return _parent;
        }

        public void SetFFTData(FFTData data)
        {
            fftData = data;
        }

        public void SetStyle(grpStyle st)
        {
            style = st;
        }

        public double valueToMicroVolt(double value)
        {
            return value / _rateMicroVolt;
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            if (fftData == null)
            {
                return;
            }
            switch (style)
            {
                case grpStyle.verticalBar:
                    DrawVerticalBar(canvas);
                    break;
                case grpStyle.pie:
                    DrawPie(canvas);
                    break;
            }
        }

        public void SetDrawRange(int maxVolt)
        {
            _maxVolt = Math.Max(10, Math.Min(1000, maxVolt));

            // Picks the first step that gives at most eight intervals, using integer division. For
            // 100, 100/20 = 5 is the first quotient at or below 8, so the step is 20 and lines
            // fall at 0, 20, 40, 60 and 80. If no step fits, 1000 is used.
            int[] steps = { 1, 2, 5, 10, 20, 50, 100, 200, 500 };
            int step = 1000;
            foreach (int s in steps)
            {
                if (maxVolt / s <= 8)
                {
                    step = s;
                    break;
                }
            }
            _voltStep = step;
        }

        public int GetDrawRange()
        {
            return _maxVolt;
        }

        private void DrawVerticalBar(Canvas canvas)
        {
            Rect rect = new Rect();
            GetLocalVisibleRect(rect);
            
            int width = rect.Width();
            // The plot takes the upper nine tenths and the value labels the bottom tenth. The
            // width splits into seven columns, and column 0 carries the grid labels.
            int height = rect.Height() * 9 / 10;
            int step = width / 7;
            int heightS = rect.Height() / 10;

            Paint paintGrp = new Paint();

            Paint paintChar = new Paint();
            paintChar.Color = Color.Black;
            paintChar.StrokeWidth = 1;
            paintChar.TextSize = heightS * 2 / 3;
            paintChar.TextAlign = Paint.Align.Center;

            for (int v = 0; v < _maxVolt; v += _voltStep)
            {
                // Maps 0 to the plot's bottom edge and _maxVolt to its top.
                int y = height - height * v / _maxVolt;
                canvas.DrawLine(0, y, width, y, paintChar);
                canvas.DrawText(v.ToString(), step / 2, y, paintChar);
            }

            // Bands 1 to 6 fill columns 1 to 6. With a width of 700 each column is 100 wide, and
            // bar 1 runs from x 114 to 186, leaving a seventh of the column empty on each side.
            for (int i = 1; i < 7; i++)
            {
                double value = fftData.GetValue(i);
                double valueV = value / _rateMicroVolt;

                int x = i * width / 7;
                paintGrp.Color = colors[i];
                canvas.DrawRect(x + step / 7, height - (int)(height * valueV / _maxVolt),
                    x + step - step / 7, height, paintGrp);

                canvas.DrawText(String.Format("{0:F1}", valueV), x + step / 2, height + heightS / 1.5f, paintChar);
                canvas.DrawText(names[i], x + step / 2, heightS / 1.5f, paintChar);
            }
        }

        private void DrawPie(Canvas canvas)
        {
            Rect rect = new Rect();
            GetLocalVisibleRect(rect);

            int width = rect.Width();
            int height = rect.Height();
            int heightS = height / 6;

            // Fits a square for the pie. In portrait it is centred vertically; otherwise it sits
            // at the right edge, leaving the left part for the legend.
            if (rect.Width() < rect.Height())
            {
                rect.Top += (rect.Height() - rect.Width()) / 2;
                rect.Bottom = rect.Top + rect.Width();
            }
            else
            {
                rect.Left = width - height;
                rect.Right = width;
            }
            RectF rectF = new RectF(rect);

            Paint paintGrp = new Paint();

            Paint paintChar = new Paint();
            paintChar.Color = Color.Black;
            paintChar.StrokeWidth = 1;
            paintChar.TextSize = height * 2 / 30;
            paintChar.TextAlign = Paint.Align.Right;

            int[] splData = new int[6];
            float total = 0;

            // Draws a legend row for each of bands 1 to 5, each row a sixth of the height, and
            // sums those values for the arcs.
            for (int i = 1; i < 6; i++)
            {
                int value = fftData.GetValue(i);
                splData[i] = value;
                total += value;

                paintGrp.Color = colors[i];

                int y = i * height / 6;
                canvas.DrawRect(3, y + heightS / 6, heightS, y + heightS - heightS / 6, paintGrp);
                canvas.DrawText((value / _rateMicroVolt).ToString("F1"), rect.Left * 9 / 10, y + heightS * 2 / 3, paintChar);
                canvas.DrawText(names[i], rect.Left / 2, y + heightS * 2 / 3, paintChar);
            }

            // The pie is drawn only when the sum exceeds the scale factor of 10; otherwise a full
            // grey circle is drawn instead.
            if (_rateMicroVolt < total)
            {
                // Starting at three quarters of the total puts the first slice at 270 degrees, the
                // top of the circle in the canvas's clockwise angles, and each later slice starts
                // where the previous share ended. With values 10, 20, 30, 20 and 20 the total is
                // 100, and slice 1 covers 270 to 309.6 degrees. That is one unit wider than its
                // share, so it overlaps the next slice.
                float baseValue = total * 3.0f / 4.0f;
                for (int i = 1; i < 6; i++)
                {
                    float value = splData[i];
                    
                    paintGrp.Color = colors[i];
                    canvas.DrawArc(rectF, baseValue * 360.0f / total, (value + 1) * 360.0f / total, true, paintGrp);
                    baseValue += value;
                }

                baseValue = total * 3.0f / 4.0f;
                paintGrp.Color = colors[0];
                canvas.DrawArc(rectF, baseValue * 360.0f / total, splData[0] * 360.0f / total, true, paintGrp);
            }
            else
            {
                paintGrp.Color = Color.Gray;
                canvas.DrawArc(rectF, 0, 360, true, paintGrp);
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Every event reaches both detectors, but only the scale detector's result is
            // returned.
            _touchDetector.OnTouchEvent(e);
            return _scaleDetector.OnTouchEvent(e);
        }
    }

    public class GrpScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener
    {
        GrpView target;
        public void SetView(GrpView v)
        {
            target = v;
        }

        public override bool OnScale(ScaleGestureDetector detector)
        {
            // With a range of 100, a factor of 1.25 gives 80 and a factor of 0.9 gives ceil(111.1)
            // = 112. SetDrawRange then clamps the result to 10 through 1000.
            int range = target.GetDrawRange();
            // Spreading the fingers gives a factor above 1, which shrinks the range and zooms in.
            // The change goes through the activity so both views stay in step. A factor below 1
            // rounds up, so that the small steps of a slow pinch still widen a small range.
            target.GetParent().SetDrawRange((int)(detector.ScaleFactor < 1 ? Math.Ceiling(range / detector.ScaleFactor) : range / detector.ScaleFactor));
            return base.OnScale(detector);
        }

        public override void OnScaleEnd(ScaleGestureDetector detector)
        {
            base.OnScaleEnd(detector);
        }
    }

    public class GrpTouchListener : GestureDetector.SimpleOnGestureListener
    {
        GrpView target;
        public void SetView(GrpView v)
        {
            target = v;
        }

        //================================================
        public override bool OnDoubleTap(MotionEvent e)
        {
            // Only the field changes, so the new style appears when the view is next drawn.
            if (target.style == GrpView.grpStyle.verticalBar)
            {
                target.style = GrpView.grpStyle.pie;
            }
            else
            {
                target.style = GrpView.grpStyle.verticalBar;
            }
            return base.OnDoubleTap(e);
        }
    }
}

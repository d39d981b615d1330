/*
 * Draws a horizontal time strip for the span FromTime to ToTime: translucent rectangles for
 * archive fragments, then tick marks with time labels along the bottom edge. Every pixel position
 * comes from MillisecondsPerPixel, which spreads TimeScale over a fixed 7000-pixel strip, so
 * FromTime, ToTime and Fragments should be set before the view is redrawn. Touches pass through a
 * GestureDetector. Taps and the release of a long press report their X coordinate through events,
 * while the start of a long press is reported without a position.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Core.Helpers.ArchiveTimeline.ArchiveFragments;

namespace Brirarel.Views.ArchiveTimeline
{
    public class TimelineStripView : View, GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// Two merge thresholds for DrawFragments: a gap narrower than either one joins
        /// neighbouring fragments into one rectangle.
        /// </summary>
        private const double MinimalDistanceBetweenFragmentsInPixels = 5;
        private const double MinimalDistanceBetweenFragmentsInMilliseconds = 4000;
        /// <summary>
        /// Logical strip length in pixels. With the default one-day scale this gives 86,400,000 /
        /// 7000 ≈ 12,342.86 ms per pixel.
        /// </summary>
        private const int StripWidth = 7000;
        private const int TimeLabelTextBottomOffset = 15;
        private const int TimeLabelTextLeftOffset = 5;
        private const int TimeLabelLineHeight = 30;
        private const int TimeLabelTextSize = 20;
        private const int FragementsBottomOffset = 35;

        private double MillisecondsPerPixel => TimeScale.TotalMilliseconds / StripWidth; 

        private GestureDetector _detector;
        /// <summary>
        /// Set in OnLongPress and cleared on the next Up in OnTouchEvent, because the gesture
        /// listener has no callback for the end of a long press.
        /// </summary>
        private bool _longPressBegan;

        public event Action<float> Tapped;
        public event Action<float> LongPressEnded;
        public event Action LongPressBegan;

        /// <summary>
        /// Color arguments are red, green, blue, alpha, so alpha 127 draws the fragments about half
        /// transparent.
        /// </summary>
        private readonly Color _fragmentsColor = new Color(240, 90, 37, 127);

        public TimelineStripView(Context context) : base(context)
        {
            Initialize();
        }

        public TimelineStripView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }
                

        public TimelineStripView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        /// <summary>
        /// Pixel X where the first time label is anchored; the other labels spread left and right
        /// from it. Initialize sets it to the strip middle, 3500.
        /// </summary>
        public double CentralTimeLabelPosition { get; set; }
        public DateTime FromTime { get; set; }
        public DateTime ToTime { get; set; }
        public TimeSpan TimeScale => ToTime - FromTime;
        public List<ArchiveFragment> Fragments { get; set; }

        /// <summary>
        /// The Up check runs before the event is forwarded, so LongPressEnded fires with the
        /// release X whatever the detector does with the Up.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (_longPressBegan &&
                e.Action == MotionEventActions.Up)
            {
                _longPressBegan = false;
                RaiseLongPressEnded(e.GetX());
            }

            return _detector.OnTouchEvent(e);
        }

        /// <summary>
        /// Returning true for the down event keeps the detector receiving the rest of the gesture,
        /// which taps and long presses need.
        /// </summary>
        public bool OnDown(MotionEvent e)
        {
            return true;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            return true;
        }

        public void OnLongPress(MotionEvent e)
        {
            _longPressBegan = true;
            RaiseLongPressBegan();
        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return true;
        }

        public void OnShowPress(MotionEvent e)
        {
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            RaiseOnTapped(e.GetX());
            return true;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            DrawFragments(canvas);
            DrawTimeLabels(canvas);
        }

        private void DrawTimeLabels(Canvas canvas)
        {
            var paintStyle = new Paint
            {
                Color = Color.White,
                TextSize = 20
            };

            paintStyle.SetStyle(Paint.Style.Fill);

            // startTextX stays fixed as the anchor, while textX is reused for each label drawn.
            var startTextX = (float)CentralTimeLabelPosition;
            var textX = (float)CentralTimeLabelPosition;
            var pixelsPerMillisecond = 1 / MillisecondsPerPixel;
            var timeIntervalBetweenLabelsInMs = GetTimeIntervalBetweenLabelsInMs();
            var timeIntervalBetweenLabelsInPixels = (float)timeIntervalBetweenLabelsInMs * pixelsPerMillisecond;

            // Time shown at the anchor, derived from its pixel offset from FromTime.
            var time = FromTime.AddMilliseconds(MillisecondsPerPixel * textX);

            // Each pass i draws one label to the right and one to the left of the anchor, i
            // intervals away. Example: one-day scale, 30-minute interval ≈ 145.8 px, anchor 3500,
            // so i = 1 draws at about 3645.8 and 3354.2. The loop runs while i intervals still fit
            // within Width, so labels can land off either end of the view.
            for (var i = 0; timeIntervalBetweenLabelsInPixels * i <= Width; i++)
            {
                if (i == 0)
                {
                    // ToLocalTime leaves Local-kind times such as the DateTime.Now default
                    // unchanged and converts Utc-kind times.
                    var timeLabel = time.ToLocalTime().ToString(GetTimeLabelFormat());
                    canvas.DrawText(timeLabel, textX + TimeLabelTextLeftOffset,
                        Height - TimeLabelTextBottomOffset, paintStyle);

                    canvas.DrawLine(textX, Height, textX, Height - TimeLabelLineHeight, paintStyle);
                }
                else
                {
                    var labelTime = time.AddMilliseconds(timeIntervalBetweenLabelsInMs * i).ToLocalTime();
                    var timeLabel = labelTime.ToString(GetTimeLabelFormat());
                    textX = startTextX + (float)timeIntervalBetweenLabelsInPixels * i;

                    canvas.DrawText(timeLabel, textX + TimeLabelTextLeftOffset,
                        Height - TimeLabelTextBottomOffset, paintStyle);

                    canvas.DrawLine(textX, Height, textX, Height - TimeLabelLineHeight, paintStyle);

                    labelTime = time.AddMilliseconds(-timeIntervalBetweenLabelsInMs * i).ToLocalTime();
                    timeLabel = labelTime.ToString(GetTimeLabelFormat());
                    textX = startTextX - (float)timeIntervalBetweenLabelsInPixels * i;

                    canvas.DrawText(timeLabel, textX + TimeLabelTextLeftOffset,
                        Height - TimeLabelTextBottomOffset, paintStyle);

                    canvas.DrawLine(textX, Height, textX, Height - TimeLabelLineHeight, paintStyle);
                }
            }
        }

        /// <summary>
        /// Merges nearby fragments by keeping one pending rectangle (left, width). Each visible
        /// fragment either extends the pending rectangle or flushes it to the canvas and starts a
        /// new one. The gap is measured from the pending right edge, so fragments out of time order
        /// give a negative gap and are always glued.
        /// </summary>
        private void DrawFragments(Canvas canvas)
        {
            const int rectangleTop = 1;
            // The pending rectangle starts at pixel 0 with zero width. A first fragment near
            // FromTime therefore glues into a rectangle that begins at 0; otherwise a zero-width
            // rectangle is flushed.
            double lastRectangleLeftGlued = 0;
            double lastRectangleWidthGlued = 0;
            var rectangeBottom = Height - FragementsBottomOffset;
            var paintRect = new Paint { Color = _fragmentsColor };
            paintRect.SetStyle(Paint.Style.Fill);

            foreach (var fragment in Fragments)
            {
                // Only fragments wholly outside the window are skipped. Partly overlapping ones
                // keep their full extent, which may start at a negative left or run past the
                // strip.
                if (fragment.ToTime < FromTime ||
                    fragment.FromTime > ToTime)
                    continue;

                CreateRectFromFragment(fragment, out var left, out var width);

                var distanceBetweenRectanglesInPixels = left - (lastRectangleLeftGlued + lastRectangleWidthGlued);
                var distanceBetweenRectanglesInMs = distanceBetweenRectanglesInPixels * MillisecondsPerPixel;
                // Either test alone merges. On a one-day scale, 5 px ≈ 61,714 ms, so the pixel
                // test dominates. On a 10-minute scale (≈ 85.7 ms/px), 4000 ms ≈ 46.7 px, so the
                // millisecond test dominates.
                if (distanceBetweenRectanglesInPixels < MinimalDistanceBetweenFragmentsInPixels ||
                    distanceBetweenRectanglesInMs < MinimalDistanceBetweenFragmentsInMilliseconds)
                {
                    // Widening by the gap plus the fragment moves the pending right edge to this
                    // fragment's right edge.
                    lastRectangleWidthGlued += distanceBetweenRectanglesInPixels + width;
                    continue;
                }

                var rect = new Rect((int)lastRectangleLeftGlued, rectangleTop, 
                    (int)(lastRectangleLeftGlued + lastRectangleWidthGlued), rectangeBottom);

                canvas.DrawRect(rect, paintRect);

                lastRectangleLeftGlued = left;
                lastRectangleWidthGlued = width;
            }

            // Flushes the last pending rectangle; when no fragment is visible this is the
            // zero-width one at 0.
            var r = new Rect((int)lastRectangleLeftGlued, rectangleTop, 
                (int)(lastRectangleLeftGlued + lastRectangleWidthGlued), rectangeBottom);
            canvas.DrawRect(r, paintRect);
        }
        
        /// <summary>
        /// Converts fragment times to pixel offsets from FromTime. Example: one-day strip from
        /// 00:00 and a fragment 01:00–01:30 gives left ≈ 291.7 and width ≈ 145.8.
        /// </summary>
        private void CreateRectFromFragment(ArchiveFragment fragment, out double left, out double width)
        {
            var fragmentFrom = fragment.FromTime;
            var fragmentTo = fragment.ToTime;
            var pixelsPerMillisecond = 1 / MillisecondsPerPixel;

            var borderLeft = (fragmentFrom - FromTime).TotalMilliseconds * pixelsPerMillisecond;
            var borderRight = (fragmentTo - FromTime).TotalMilliseconds * pixelsPerMillisecond;
            left = borderLeft;
            width = borderRight - borderLeft;
        }

        /// <summary>
        /// Defaults: a one-day window starting now and an empty fragment list, so OnDraw can run
        /// before any data is supplied.
        /// </summary>
        private void Initialize()
        {
            SetMinimumWidth(StripWidth);
            CentralTimeLabelPosition = (double)StripWidth / 2;
            _detector = new GestureDetector(Context, this);
            FromTime = DateTime.Now;
            ToTime = FromTime.AddDays(1);
            Fragments = new List<ArchiveFragment>();
        }

        /// <summary>
        /// Picks the label spacing from the visible span using strict comparisons. An 8-hour span
        /// gives 15 minutes, and exactly 12 hours also falls to 15 minutes.
        /// </summary>
        private double GetTimeIntervalBetweenLabelsInMs()
        {
            if (TimeScale.TotalMilliseconds > TimeSpan.FromHours(12).TotalMilliseconds)
                return TimeSpan.FromMinutes(30).TotalMilliseconds;

            if (TimeScale.TotalMilliseconds > TimeSpan.FromHours(6).TotalMilliseconds)
                return TimeSpan.FromMinutes(15).TotalMilliseconds;

            if (TimeScale.TotalMilliseconds > TimeSpan.FromHours(1).TotalMilliseconds)
                return TimeSpan.FromMinutes(5).TotalMilliseconds;

            if (TimeScale.TotalMilliseconds > TimeSpan.FromMinutes(30).TotalMilliseconds)
                return TimeSpan.FromMinutes(1).TotalMilliseconds;

            return TimeSpan.FromSeconds(30).TotalMilliseconds;
        }
        
        /// <summary>
        /// Seconds appear only for spans under 30 minutes, where labels can be 30 seconds apart.
        /// </summary>
        private string GetTimeLabelFormat()
        {
            if (TimeScale.TotalMilliseconds < TimeSpan.FromMinutes(30).TotalMilliseconds)
                return "HH:mm:ss";

            return "HH:mm";
        }

        /// <summary>
        /// The null-conditional invoke makes raising an event with no subscribers a no-op.
        /// </summary>
        private void RaiseOnTapped(float position)
        {
            Tapped?.Invoke(position);
        }

        private void RaiseLongPressEnded(float position)
        {
            LongPressEnded?.Invoke(position);
        }

        private void RaiseLongPressBegan()
        {
            LongPressBegan?.Invoke();
        }

    }
}

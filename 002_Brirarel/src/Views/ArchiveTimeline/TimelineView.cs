/*
 * A horizontally scrolling archive timeline. It maps between time and pixel offsets over a fixed
 * 7000-pixel strip that spans FromTime to ToTime, and turns taps, long presses, pinches and
 * scrolls into time-based events. The strip child and the position indicator come from the
 * inflated layout in OnFinishInflate. The loading bar and text labels must be assigned from
 * outside before touch or scroll handling runs. During a long press, touches move the indicator
 * and the time label instead of scrolling. A pinch blocks normal scrolling until it ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Core.Helpers.ArchiveTimeline.Model;
using Core.Helpers.ArchiveTimeline.View;
using Core.Helpers.Localization;
using Manager;
using Log = Android.Util.Log;
using String = Java.Lang.String;

namespace Brirarel.Views.ArchiveTimeline
{
    public class TimelineView : HorizontalScrollView, ITimelineView,
        ScaleGestureDetector.IOnScaleGestureListener
    {
        private const string DateFormat = "dd MMM";

        private TimelineStripView _timelineStrip;
        private PositionIndicatorView _positionIndicator;
        private ScaleGestureDetector _scaleDetector;

        /// <summary>
        /// True between OnScaleBegin and OnScaleEnd. While it is set, DispatchTouchEvent keeps
        /// touches from the scroll view and IsPositionIndicatorGoneFromScreen returns false.
        /// </summary>
        private bool _scaleGestureStarted;
        private bool _longPressBegan;

        /// <summary>
        /// Content-space x (focus plus ScrollX) where the pinch started, reused as the anchor for
        /// every scale step.
        /// </summary>
        private float _pinchGestureInitialPosition;

        private CultureInfo _langCulture;

        public event Action<DateTime> Tapped;
        public event Action OnScrolled;
        public event Action LongPressBegan;
        public event Action<DateTime> LongPressEnded;
        public event Action PinchGestureEnded;

        public event EventHandler<PinchGestureEventArgs> PinchGestureRecognized;
        public event EventHandler<TimelineScrolledToBorderEventArgs> TimelineScrolledToBorder;
        
        /// <summary>
        /// Product of the per-step factors since the pinch began, reset to 1 when it ends. For
        /// example, steps of 1.1 and 1.2 report 1.1 and then 1.32.
        /// </summary>
        private float _scaleFactor = 1;

        public TimelineView(Context context) : base(context)
        {
            Initialize();
        }

        public TimelineView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public TimelineView(Context context, IAttributeSet attrs, int defStyle) :
            base(context, attrs, defStyle)
        {
            Initialize();
        }

        public DateTime FromTime
        {
            get => _timelineStrip.FromTime;
            set => _timelineStrip.FromTime = value;
        }

        public DateTime ToTime
        {
            get => _timelineStrip.ToTime;
            set => _timelineStrip.ToTime = value;
        }

        public TimeSpan TimeScale => ToTime - FromTime;

        /// <summary>
        /// Fixed content width used by every time/pixel conversion, so zooming changes FromTime and
        /// ToTime but not the width. A one-day span gives 86,400,000 / 7000 ≈ 12,343 ms per pixel.
        /// </summary>
        public double WidthInPixels => 7000;

        public ProgressBar LoadingIndicator { get; set; }

        public TextView TimeTextView { get; set; }

        public TextView CurrentDateTextView { get; set; }

        public TextView NextDateTextView { get; set; }

        public TextView PreviousDateTextView { get; set; }

        public bool IsPositionIndicatorGoneFromScreen()
        {
            var pos = _positionIndicator.GetX();
            // The indicator x is in content coordinates, so it is off screen when it is left of
            // ScrollX or right of ScrollX + Width.
            return !_scaleGestureStarted && (pos < ScrollX || pos > ScrollX + Width);
        }

        public void ShowFragments(List<Core.Helpers.ArchiveTimeline.ArchiveFragments.ArchiveFragment> fragments)
        {
            _timelineStrip.Fragments = fragments;
            _timelineStrip.Invalidate();
        }

        public void ScrollToPosition(DateTime time, bool toCenter = true)
        {
            var pos = GetPositionForTime(time);
            // Centering subtracts half the viewport. For example, a time at pixel 3500 with Width
            // 1000 scrolls to 3000.
            var newScrollX = toCenter ? pos - Width / 2f : pos;
            ScrollX = (int)newScrollX;
            UpdateDateLabels();
        }

        public void UpdateTimeBorders(DateTime fromTime, DateTime toTime)
        {
            FromTime = fromTime;
            ToTime = toTime;
            _timelineStrip.Invalidate();
        }

        public void UpdatePositionIndicator(DateTime time)
        {
            // While the finger drags the indicator during a long press, playback updates must not
            // move it.
            if (_longPressBegan)
            {
                return;
            }

            var pos = GetPositionForTime(time);
            // Offset by half the indicator's width so its middle sits on the time.
            _positionIndicator.SetX((float)(pos - _positionIndicator.Width / 2));
        }

        public void ChangeLoadingIndicatorState(LoadingIndicatorState state)
        {
            // Any state other than Hidden shows the bar.
            LoadingIndicator.Visibility = state == LoadingIndicatorState.Hidden
                ? ViewStates.Invisible
                : ViewStates.Visible;
        }

        public void ChangeVisibility(bool visible)
        {
            Visibility = visible ? ViewStates.Visible : ViewStates.Invisible;
        }

        public DateTime GetCurrentPosition()
        {
            // Converts the indicator's left-edge x, which UpdatePositionIndicator sets to the
            // time's position minus half the indicator's width.
            var newPosition = _positionIndicator.GetX();
            return GetTimeForPosition(newPosition);
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            try
            {
                if (_longPressBegan)
                {
                    // Content-space x of the first pointer, used to place the indicator under the
                    // finger.
                    var time = e.GetX(0) + ScrollX;
                    _positionIndicator.SetX(time - _positionIndicator.Width / 2);
                    UpdateTimeLabel(e.GetX(0));
                    // Long-press touches go straight to the strip so it can detect the release;
                    // the scale detector and the scrolling are bypassed.
                    return _timelineStrip.OnTouchEvent(e);
                }

                // The scale detector sees every other event first. Once a pinch has started, its
                // result is returned and the scroll view does not scroll.
                var eventHandled = _scaleDetector.OnTouchEvent(e);
                return _scaleGestureStarted ? eventHandled : base.DispatchTouchEvent(e);
            }
            catch (Exception ex)
            {
                Log.Debug(nameof(TimelineView), ex.Message);
                AndroidApplicationManager.Log.LogError(ex,
                    "D902EA17-0205-4437-94DA-FE554E3734A0", "Обработка жеста");
                // Any error while handling a gesture is logged, and the event is reported as
                // unhandled.
                return false;
            }
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            // The children exist only after inflation, so members that use the strip or the
            // indicator cannot work before this runs.
            _timelineStrip = FindViewById<TimelineStripView>(Resource.Id.timeline_strip);
            _positionIndicator = FindViewById<PositionIndicatorView>(Resource.Id.time_Indicator);
            _timelineStrip.Tapped += TimelineStripOnTapped;
            _timelineStrip.LongPressEnded += TimelineStripOnLongPressEnded;
            _timelineStrip.LongPressBegan += TimelineStripOnLongPressBegan;
        }

        public bool OnScale(ScaleGestureDetector detector)
        {
            _scaleFactor *= detector.ScaleFactor;
            SetCentralTimeLabelPosition(_pinchGestureInitialPosition);
            RaiseScaleGestureRecognized(_scaleFactor, _pinchGestureInitialPosition);
            return true;
        }

        public bool OnScaleBegin(ScaleGestureDetector detector)
        {
            // Stored in content coordinates, so the anchor stays on the same strip point if the
            // view scrolls.
            _pinchGestureInitialPosition = detector.FocusX + ScrollX;
            _scaleGestureStarted = true;
            return true;
        }

        public void OnScaleEnd(ScaleGestureDetector detector)
        {
            _scaleGestureStarted = false;
            _scaleFactor = 1f;
            RaiseScaleGestureEnded();
        }

        private void UpdateTimeLabel(float position)
        {
            // The position is relative to the viewport; adding ScrollX converts it to the strip
            // before it is mapped to local time in long-time format.
            var time = GetTimeForPosition(position + ScrollX);
            time = time.ToLocalTime();
            var text = time.ToString("T");
            TimeTextView.SetX(position - TimeTextView.Width / 2f);
            TimeTextView.Text = text;
        }

        private void Initialize()
        {
            _langCulture = LocalizationManager.Instance.CurrentCulture;
            // The view itself is the scale listener; this runs from every constructor, before
            // inflation finishes.
            _scaleDetector = new ScaleGestureDetector(Context, this);
            ViewTreeObserver.ScrollChanged += OnScrollChanged;
        }

        private void SetCentralTimeLabelPosition(double position)
        {
            _timelineStrip.CentralTimeLabelPosition = position;
        }

        private double GetPositionForTime(DateTime time)
        {
            // For example, a 7-hour span gives 25,200,000 ms / 7000 = 3600 ms per pixel, so a time
            // one hour after FromTime sits at pixel 1000.
            var pixelsPerMillisecond = 1d / MillisecondsPerPixel(TimeScale.TotalMilliseconds);
            return (time - FromTime).TotalMilliseconds * pixelsPerMillisecond;
        }

        private void TimelineStripOnLongPressBegan()
        {
            TimeTextView.Visibility = ViewStates.Visible;
            _longPressBegan = true;
            RaiseLongPressBegan();
        }

        private void TimelineStripOnLongPressEnded(float f)
        {
            _longPressBegan = false;
            TimeTextView.Visibility = ViewStates.Invisible;
            // The strip reports a viewport x, and ScrollX converts it to a content position.
            var time = GetTimeForPosition(f + ScrollX);
            RaiseLongPressEnded(time);
        }

        private void TimelineStripOnTapped(float f)
        {
            // Unlike the long-press end, no ScrollX is added; the tap x is mapped to time as
            // given.
            var time = GetTimeForPosition(f);
            RaiseOnTapped(time);
        }

        private void OnScrollChanged(object sender, EventArgs eventArgs)
        {
            UpdateDateLabels();
            // Maps ScrollX, the viewport's left edge, to the time passed with border events.
            var centerTime = GetTimeForPosition(ScrollX);
            if (IsScrolledToBorder(out var direction))
            {
                RaiseTimelineScrolledToBorder(direction, centerTime);
            }
            else
            {
                RaiseViewScrolled();
            }
        }

        private void UpdateDateLabels()
        {
            // The time at the viewport centre decides which day the current-date label shows.
            var xCenter = ScrollX + Width / 2;
            var time = GetTimeForPosition(xCenter);
            var centerTime = time.ToLocalTime();
            var text = centerTime.ToString(DateFormat, _langCulture);
            CurrentDateTextView.Text = text;
            var utcTime = DateTime.UtcNow;
            // Hours to add to a local time to get UTC, for example −3 in UTC+3. It is added to
            // local midnight so the day boundary lands on the UTC-based strip.
            var utcTimeOffsetInHours = (utcTime - utcTime.ToLocalTime()).TotalHours;
            time = new DateTime(centerTime.Year, centerTime.Month, centerTime.Day, 0, 0, 0);
            var currentDayStart = GetPositionForTime(time.AddHours(utcTimeOffsetInHours));
            // The previous-day label shows only when local midnight is after the strip start and
            // the label would still reach into the viewport. It is placed one and a half label
            // widths left of the boundary.
            if (currentDayStart > 0 && currentDayStart + PreviousDateTextView.Width > ScrollX)
            {
                PreviousDateTextView.SetX((float)(currentDayStart - ScrollX - PreviousDateTextView.Width * 1.5d));
                PreviousDateTextView.Text = centerTime.AddDays(-1).ToString(DateFormat, _langCulture);
                PreviousDateTextView.Visibility = ViewStates.Visible;
            }
            else
            {
                PreviousDateTextView.Visibility = ViewStates.Invisible;
            }

            time = new DateTime(centerTime.Year, centerTime.Month, centerTime.Day, 0, 0, 0);
            time = time.AddDays(1);
            var nextDayStart = GetPositionForTime(time.AddHours(utcTimeOffsetInHours));
            // Shown once the next midnight is inside the strip and within one previous-label width
            // past the right edge. For example, with ScrollX 0, Width 1000, boundary 1100 and
            // labels 150 wide, 1150 > 1100, so x = 1000 + 50 − (1000 − 1100) = 1150.
            if (nextDayStart < WidthInPixels &&
                ScrollX + Width + PreviousDateTextView.Width > nextDayStart)
            {
                NextDateTextView.SetX((float)(Width +
                                              NextDateTextView.Width / 3 -
                                              (ScrollX + Width - nextDayStart)));
                NextDateTextView.Text = centerTime.AddDays(1).ToString(DateFormat, _langCulture);
                NextDateTextView.Visibility = ViewStates.Visible;
            }
            else
            {
                NextDateTextView.Visibility = ViewStates.Invisible;
            }
        }

        private DateTime GetTimeForPosition(double position)
        {
            // Inverse of GetPositionForTime: pixels times milliseconds per pixel, added to
            // FromTime.
            var time = position * MillisecondsPerPixel(TimeScale.TotalMilliseconds);
            return FromTime.AddMilliseconds(time);
        }

        /// <summary>
        /// Reports ToBegin at or before 0 and ToEnd once the viewport's right edge reaches 7000.
        /// For example, with Width 1000, ToEnd is reported from ScrollX 6000.
        /// </summary>
        private bool IsScrolledToBorder(out ScrollDirection direction)
        {
            var scrollX = ScrollX;
            direction = ScrollDirection.ToBegin;
            if (scrollX <= 0)
            {
                return true;
            }

            if (scrollX < WidthInPixels - Width)
            {
                return false;
            }

            direction = ScrollDirection.ToEnd;
            return true;
        }

        private double MillisecondsPerPixel(double totalMilliseconds)
        {
            // A zero span gives 0 ms per pixel, so every position maps to FromTime.
            return totalMilliseconds / WidthInPixels;
        }

        private void RaiseScaleGestureRecognized(float scaleFactor, float gestureLocation)
        {
            // Location is the content-space anchor stored when the pinch started, not the current
            // focus.
            PinchGestureRecognized?.Invoke(this,
                new PinchGestureEventArgs
                {
                    ScaleFactor = scaleFactor,
                    Location = gestureLocation

                });
        }

        private void RaiseScaleGestureEnded()
        {
            PinchGestureEnded?.Invoke();
        }


        private void RaiseViewScrolled()
        {
            OnScrolled?.Invoke();
        }

        private void RaiseOnTapped(DateTime time)
        {
            Tapped?.Invoke(time);
        }

        private void RaiseTimelineScrolledToBorder(ScrollDirection scrollDirection, DateTime currentTime)
        {
            TimelineScrolledToBorder?.Invoke(this,
                new TimelineScrolledToBorderEventArgs
                {
                    ScrollDirection = scrollDirection,
                    CurrentTime = currentTime
                });
        }

        private void RaiseLongPressBegan()
        {
            LongPressBegan?.Invoke();
        }

        private void RaiseLongPressEnded(DateTime time)
        {
            LongPressEnded?.Invoke(time);
        }
    }
}

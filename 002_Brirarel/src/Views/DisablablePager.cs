/*
 * A ViewPager whose swiping can be turned off by an outside provider, which both touch handling
 * and interception ask on every event. With no provider set, paging stays enabled.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;

namespace Brirarel.Views
{
    public class DisablablePager : ViewPager
    {
        public IPagingAvailabilityProvider PagingAvailabilityProvider { get; set; }

        public DisablablePager(IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        public DisablablePager(Context context) : base(context)
        {
        }

        public DisablablePager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            var isPagingAvailable = PagingAvailabilityProvider?.IsPagingEnabled() ?? true;
            // The && skips the base handler when paging is off, so the pager neither scrolls nor
            // consumes the event.
            return isPagingAvailable && base.OnTouchEvent(e);
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            try
            {
                var isPagingAvailable = PagingAvailabilityProvider?.IsPagingEnabled() ?? true;
                return isPagingAvailable && base.OnInterceptTouchEvent(ev);
            }
            catch (Java.Lang.IllegalArgumentException)
            {
                return true;
            }            
        }
    }
}

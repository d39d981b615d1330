/*
 * Reads display geometry from an activity's default display. The pixel size comes straight from
 * DisplayMetrics. The dp size divides each pixel dimension by the density and truncates the
 * result. If the activity, its window manager or its display is null, the pixel size is Size.Empty
 * and the metrics object is returned unfilled.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Core.Helpers.Helpers;

namespace Brirarel.Util.Extensions
{
    public static class ActivityExtensions
    {
        private static double MinimumResolutionForTabletInInches = 6.5;

        public static Size GetDisplaySize(this Activity activity)
        {
            var display = activity?.WindowManager?.DefaultDisplay;
            if (display == null)
                return Size.Empty;

            var metrics = new Android.Util.DisplayMetrics();
            display.GetMetrics(metrics);
            var width = metrics.WidthPixels;
            var height = metrics.HeightPixels;

            return new Size(width, height);
        }

        public static Size GetDisplaySizeInDp(this Activity activity)
        {
            var pixelDisplaySize = GetDisplaySize(activity);
            var density = GetDisplayDensity(activity);
            // Example: 1080x1920 px at density 2.625 gives 411.43 and 731.43, which the int casts
            // below truncate to 411x731 dp.
            var width = pixelDisplaySize.Width / density;
            var height = pixelDisplaySize.Height / density;

            return new Size((int) width, (int) height);
        }

        public static float GetDisplayDensity(this Activity activity)
        {
            return GetDisplayMetrics(activity).Density;
        }

        public static Android.Util.DisplayMetrics GetDisplayMetrics(this Activity activity)
        {
            var metrics = new Android.Util.DisplayMetrics();
            var display = activity?.WindowManager?.DefaultDisplay;
            if (display == null)
                return metrics;

            display.GetMetrics(metrics);
            return metrics;
        }
    }
}

/*
 * Ties the Android window to a BaseContentPage while that page is shown. On attach it saves the
 * activity's requested orientation, the navigation bar color and, on API 26 and up, the system UI
 * visibility flags, then applies the page's orientation rule and background color. Later changes
 * to IsLandscapeOrientationAvailable or BackgroundColor re-apply the matching setting, and Dispose
 * writes the saved values back. The snapshot must therefore be taken in OnElementChanged before
 * anything is changed.
 */
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Core.Helpers.GUI.CommonViews;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using Page = Xamarin.Forms.Page;
using Android.OS;
using Android.Views;
using Android.Graphics.Drawables;

[assembly: ExportRenderer(typeof(BaseContentPage), typeof(Brirarel.GUI.Renderers.BaseContentPageRenderer))]
namespace Brirarel.GUI.Renderers
{
    public class BaseContentPageRenderer : PageRenderer
    {
        private BaseContentPage _baseContentPage;
        /// <summary>
        /// Window state captured before this page altered it; Dispose restores these values.
        /// </summary>
        private ScreenOrientation _previousPageOrientation;
		private Color _previousNavigationBarColor;
        private StatusBarVisibility _previousBarVisibilityFlags;


		public BaseContentPageRenderer(Context c) : base(c)
        {
        }

		protected override void Dispose(bool disposing)
        {
            MainActivity.Instance.Window.SetNavigationBarColor(_previousNavigationBarColor);
            MainActivity.Instance.RequestedOrientation = _previousPageOrientation;

            // The flags are only captured on API 26 and up, so they are only restored there too.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                MainActivity.Instance.Window.DecorView.SystemUiVisibility = _previousBarVisibilityFlags;
            }

            base.Dispose(disposing);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            _baseContentPage = e.NewElement as BaseContentPage;
            // Leaves the saved fields untouched when there is neither a new nor a current element.
            if (e.NewElement == null && Element == null) return;

            _previousPageOrientation = MainActivity.Instance.RequestedOrientation;

            int navigationBarColor = MainActivity.Instance.Window.NavigationBarColor;
            _previousNavigationBarColor = new Color(navigationBarColor);

            if ((int)Build.VERSION.SdkInt >= 26)
			{
                _previousBarVisibilityFlags = MainActivity.Instance.Window.DecorView.SystemUiVisibility;
			}

            UpdateOrientation();
            UpdateAndroidNavigationBarColor();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (_baseContentPage == null) return;

            if (e.PropertyName == nameof(BaseContentPage.IsLandscapeOrientationAvailable))
                UpdateOrientation();
            else if (e.PropertyName == nameof(BaseContentPage.BackgroundColor))
                UpdateAndroidNavigationBarColor();
        }

        private void UpdateOrientation()
        {
            if (_baseContentPage == null) return;

            var isLandscapeOrientationAvailable = _baseContentPage.IsLandscapeOrientationAvailable;
            // Unspecified lets the system follow the device rotation; otherwise the screen is
            // locked to portrait.
            MainActivity.Instance.RequestedOrientation = isLandscapeOrientationAvailable
                ? ScreenOrientation.Unspecified
                : ScreenOrientation.Portrait;
        }

        private void UpdateAndroidNavigationBarColor()
        {
            var newColor = _baseContentPage.BackgroundColor;

            var androidWindow = MainActivity.Instance.Window;
            var androidColor = newColor.ToAndroid();
            androidWindow.SetNavigationBarColor(androidColor);

	        // Below API 26 only the bar color is set; the light-navigation-bar flag needs API 26.
	        if ((int) Build.VERSION.SdkInt < 26) return;

	        // Rec. 709 weighted brightness on 0–255 channels: white gives 255 > 127.5 and sets
	        // LightNavigationBar, so the system draws dark icons on the light bar; black gives 0
	        // and clears the flag.
	        var colorIsDark = 0.2126 * androidColor.R + 0.7152 * androidColor.G + 0.0722 * androidColor.B > 127.5;

	        var flags = (SystemUiFlags)androidWindow.DecorView.SystemUiVisibility;

			// Setting uses OR; clearing XORs only after HasFlag confirms the flag is set, so the
			// other visibility flags are kept.
			if (colorIsDark)
				flags |= SystemUiFlags.LightNavigationBar;
			else if (flags.HasFlag(SystemUiFlags.LightNavigationBar))
				flags ^= SystemUiFlags.LightNavigationBar;
			
			androidWindow.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
		}
	}
}

/*
 * Gives dialog views a bindable popup animation, defaulting to a 200 ms fade in and out that also
 * fades the background, and sizes a dialog from its item count and the screen. MeasureSize reads
 * the last page of the view's navigation stack, so the view must already be on one.
 */
using System.Linq;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Interfaces.Animations;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Core.Helpers.GUI.Dialogs
{
	public abstract class AnimatedDialogView : ContentView
	{
		public static readonly BindableProperty AnimationProperty = BindableProperty.CreateAttached(
			nameof(Animation), typeof(IPopupAnimation), typeof(AnimatedDialogView), new FadeAnimation
			{
				DurationIn = 200, DurationOut = 200,
				EasingIn = Easing.SinOut, EasingOut = Easing.SinIn,
				HasBackgroundAnimation = true
			});

		public IPopupAnimation Animation
		{
			get => (IPopupAnimation) GetValue(AnimationProperty);
			set => SetValue(AnimationProperty, value);
		}
	}

	internal static class DialogSizeHelper
	{
		public static void MeasureSize(ContentView view, int itemsCount)
		{
			// Height grows 50 per item plus 30, e.g. 4 items give 230.
			var keyboardHeight = itemsCount * 50 + 30;
			var width = DeviceDisplay.MainDisplayInfo.Width;
			var height = DeviceDisplay.MainDisplayInfo.Height;
			double dialogWidth;
			// Width is the shorter screen side converted from pixels to device-independent units,
			// e.g. 1080 px at density 3 gives 360.
			if (width < height)
			{
				dialogWidth = width / (double) DeviceDisplay.MainDisplayInfo.Density;
			}
			else
			{
				dialogWidth = height / (double) DeviceDisplay.MainDisplayInfo.Density;
			}

			view.WidthRequest = dialogWidth;
			view.HeightRequest = keyboardHeight;

			var safeArea = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(view.Navigation.NavigationStack.Last().On<iOS>());
			// A negative bottom margin pushes the dialog down over the iOS bottom safe-area inset.
			view.Margin = new Thickness(0, 0, 0, -safeArea.Bottom);
		}
	}
}

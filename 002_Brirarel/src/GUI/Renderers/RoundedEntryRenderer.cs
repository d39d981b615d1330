/*
 * Styles a RoundedEntry as a light gray pill: a GradientDrawable fill with a 60 px corner radius,
 * 40 px side and 5 px vertical padding, no keyboard suggestions, and a localized Send action label
 * that is re-applied after every property change.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Core.Helpers.GUI.Styles;
using Core.Helpers.Localization;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(Core.Helpers.GUI.CommonViews.RoundedEntry), typeof(Brirarel.GUI.Renderers.RoundedEntryRenderer))]
namespace Brirarel.GUI.Renderers
{
	public class RoundedEntryRenderer : EntryRenderer
	{
		public RoundedEntryRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);

			if (Control == null) return;
			
			var gd = new GradientDrawable();
			gd.SetColor(ColorResources.LightGray50.ToAndroid());
			gd.SetCornerRadius(60f);
			// Padding and radius are raw pixels, so their on-screen size varies with screen
			// density.
			Control.SetPadding(40, 5, 40, 5);
			Control.SetBackgroundDrawable(gd);

			Control.SetRawInputType(InputTypes.TextFlagNoSuggestions);
			Control.SetImeActionLabel(LocalizationResource.Send, Control.ImeOptions);
		}
		
		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			Control.SetImeActionLabel(LocalizationResource.Send, Control.ImeOptions);
		}
	}
}

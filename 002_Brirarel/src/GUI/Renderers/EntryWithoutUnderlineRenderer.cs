/*
 * Hides the native entry's underline by replacing its background with a transparent
 * GradientDrawable, and labels the keyboard action key with the localized Send text.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Core.Helpers.Localization;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(Core.Helpers.GUI.CommonViews.EntryWithoutUnderline), typeof(Brirarel.GUI.Renderers.EntryWithoutUnderlineRenderer))]
namespace Brirarel.GUI.Renderers
{
    public class EntryWithoutUnderlineRenderer : EntryRenderer
    {
        public EntryWithoutUnderlineRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Without a native control there is nothing to restyle.
            if (Control == null) return;

			var gd = new GradientDrawable();
			gd.SetColor((int) Color.Transparent);
			Control.SetBackgroundDrawable(gd);

	        Control.SetImeActionLabel(LocalizationResource.Send, Control.ImeOptions);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

	        // Re-applied after every property change using the control's current ImeOptions, so
	        // the label keeps up with any change to those options.
	        Control.SetImeActionLabel(LocalizationResource.Send, Control.ImeOptions);
		}
    }
}

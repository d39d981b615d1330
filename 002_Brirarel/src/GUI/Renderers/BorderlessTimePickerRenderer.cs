/*
 * Applies the same borderless treatment to every TimePicker: after each property change the native
 * background becomes a GradientDrawable with a zero-width transparent stroke, and all padding is
 * zeroed.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using System.ComponentModel;
using Android.Graphics;
using Android.Graphics.Drawables;
using Java.Lang;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.TimePicker), typeof(Brirarel.GUI.Renderers.BorderlessTimePickerRenderer))]
namespace Brirarel.GUI.Renderers
{
	public class BorderlessTimePickerRenderer : TimePickerRenderer
	{
		public BorderlessTimePickerRenderer(Context c) : base(c) { }

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			// Property changes can arrive before the native control exists; nothing is restyled
			// then.
			if (Control == null) return;

			var gd = new GradientDrawable();
			gd.SetStroke(0, Android.Graphics.Color.Transparent);
			Control.SetBackground(gd);
			Control.SetPadding(0, 0, 0, 0);
			SetPadding(0, 0, 0, 0);

		}
	}
}

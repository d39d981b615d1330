/*
 * Strips the native date picker's border and padding: after every element property change it swaps
 * in a fresh GradientDrawable with a zero-width transparent stroke and zeroes padding on both the
 * control and the renderer view.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.DatePicker), typeof(Brirarel.GUI.Renderers.BorderlessDatePickerRenderer))]
namespace Brirarel.GUI.Renderers
{
	public class BorderlessDatePickerRenderer : DatePickerRenderer
	{
		public BorderlessDatePickerRenderer(Context c) : base(c) { }

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (Control == null) return;

			var gd = new GradientDrawable();
			gd.SetStroke(0, Android.Graphics.Color.Transparent);
			Control.SetBackground(gd);
			Control.SetPadding(0, 0, 0, 0);
			SetPadding(0, 0, 0, 0);

		}
	}
}

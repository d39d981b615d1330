/*
 * Adds a drop shadow to a ShadowLabel using its Radius and ShadowColor, offset 5 px right and 5 px
 * down, set once on attach. The base class is this namespace's LabelRenderer, so font padding is
 * also turned off.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Core.Helpers.GUI.CommonViews;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(ShadowLabel), typeof(Brirarel.GUI.Renderers.ShadowLabelRenderer))]
namespace Brirarel.GUI.Renderers
{
	public class ShadowLabelRenderer : LabelRenderer
	{
		public ShadowLabelRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged(e);

			if (!(Element is ShadowLabel shadowText)) return;

			var radius = shadowText.Radius;
			var color = shadowText.ShadowColor.ToAndroid();
			Control.SetShadowLayer(radius, 5, 5, color);
		}
	}
}

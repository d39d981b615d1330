/*
 * Gives a CornerRadiusFrame separate radii per corner by rewriting the GradientDrawable behind the
 * native frame, both when the element attaches and when the custom radius properties change.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Core.Helpers.GUI.CommonViews;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CornerRadiusFrame), typeof(Brirarel.GUI.Renderers.CornerRadiusFrameRenderer))]
namespace Brirarel.GUI.Renderers
{
    internal class CornerRadiusFrameRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
    {
        public CornerRadiusFrameRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Frame> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null && Control != null) UpdateCornerRadius();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == "CustomCornerRadius" || e.PropertyName == "CornerRadiusFrame") UpdateCornerRadius();
        }

        private void UpdateCornerRadius()
        {
            // Frames whose background is not a GradientDrawable, or elements with no
            // CustomCornerRadius, are left unchanged.
            if ((Control.Background as GradientDrawable) is GradientDrawable gd)
            {
                var cr = (Element as CornerRadiusFrame)?.CustomCornerRadius;
                if (!cr.HasValue) return;

                // Radii are given in device-independent units and converted to pixels, e.g. 8 at
                // density 2.0 becomes 16.
                var radiusTopLeft = Context.ToPixels(cr.Value.TopLeft);
                var radiusTopRight = Context.ToPixels(cr.Value.TopRight);
                var radiusBottomLeft = Context.ToPixels(cr.Value.BottomLeft);
                var radiusBottomRight = Context.ToPixels(cr.Value.BottomRight);

                // SetCornerRadii takes eight values, an x and a y radius per corner in the order
                // top-left, top-right, bottom-right, bottom-left, so each radius is repeated to
                // keep the corners circular.
                var radii = new[]
                {
                    radiusTopLeft, radiusTopLeft, radiusTopRight, radiusTopRight, radiusBottomRight, radiusBottomRight,
                    radiusBottomLeft, radiusBottomLeft
                };
                gd.SetCornerRadii(radii);
            }
        }
    }
}

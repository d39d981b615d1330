/*
 * Android renderer for BaseMultipictureNativeView. It owns one LinearLayout as the native control
 * and hands it to the element to inflate its content. On every layout pass it forces that layout
 * to the renderer's full bounds. It also forwards orientation changes and teardown to the element.
 */
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;
using Orientation = Android.Content.Res.Orientation;

[assembly: ExportRenderer(typeof(Brirarel.NativeUICompatibility.Android.BaseMultipictureNativeView), typeof(Brirarel.NativeUICompatibility.Android.MultipictureNativeViewRenderer))]
namespace Brirarel.NativeUICompatibility.Android
{
    class MultipictureNativeViewRenderer : ViewRenderer<BaseMultipictureNativeView, LinearLayout>
    {
        /// <summary>
        /// Orientation seen at the previous layout pass. It stays null until the first pass, so the
        /// first layout never reports a change.
        /// </summary>
        Orientation? _previousScreenOrientation;

        public MultipictureNativeViewRenderer(Context context) : base(context)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<BaseMultipictureNativeView> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                // The layout is created once and kept when the element changes, so a later element
                // inflates into the same container.
                SetNativeControl(new LinearLayout(Context));
            }

            LayoutInflater inflater = LayoutInflater.FromContext(Context);

            // Element is null when the renderer is being detached, so there is nothing to inflate then.
            if (Element != null)
                Element.OnCreateView(inflater, Control);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);

            var width = right - left;
            var height = bottom - top;

            // Exact specs pin the child to the renderer size. For example, bounds from 0,0 to
            // 1080,600 give a 1080 by 600 layout placed at the origin.
            var widthMeasureSpec = View.MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly);
            var heightMeasureSpec = View.MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly);

            Control.Measure(widthMeasureSpec, heightMeasureSpec);
            Control.Layout(0, 0, width, height);

            Orientation screenOrientation = Context.Resources.Configuration.Orientation;

            // Only a real switch, such as portrait to landscape, reaches the element. Repeated
            // layouts in the same orientation do nothing.
            if (_previousScreenOrientation != null
                && _previousScreenOrientation != screenOrientation)
            {
                Element.OnScreenOrientationChanged(screenOrientation);
            }

            _previousScreenOrientation = screenOrientation;
        }

        protected override void Dispose(bool disposing)
        {
            // Tearing down the renderer also stops the element, calling OnDisappearing before its
            // Dispose.
            if (Element != null)
            {
                Element.OnDisappearing();
                Element.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}

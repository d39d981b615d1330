/*
 * Registers an Android renderer for the shared CustomImageButton. It keeps the stock image-button
 * behavior but sets the native background to transparent on every element change.
 */
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Core.Helpers.SmartAssistant.Chat.CustomImageButton), typeof(Brirarel.SmartAssistant.Renderers.CustomImageButtonRenderer))]
namespace Brirarel.SmartAssistant.Renderers
{
    public class CustomImageButtonRenderer: ImageButtonRenderer
    {
        public CustomImageButtonRenderer(Context context):base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<ImageButton> e)
        {
            base.OnElementChanged(e);
            // Runs after the base call, so the transparent color is applied last.
            SetBackgroundColor(Android.Graphics.Color.Transparent);
        }
    }
}

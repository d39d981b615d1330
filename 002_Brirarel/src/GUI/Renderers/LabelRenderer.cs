/*
 * Replaces the renderer for every Label and turns off Android's extra font padding above and below
 * the text; a missing control is skipped.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(Label), typeof(Brirarel.GUI.Renderers.LabelRenderer))]
namespace Brirarel.GUI.Renderers
{
	public class LabelRenderer : Xamarin.Forms.Platform.Android.LabelRenderer
	{
		public LabelRenderer(Context context) : base(context) {}

		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged(e);

			Control?.SetIncludeFontPadding(false);
		}
	}
}

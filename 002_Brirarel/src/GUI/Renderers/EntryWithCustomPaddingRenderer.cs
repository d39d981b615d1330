/*
 * Removes the top padding of the native entry field when an element attaches, keeping its left,
 * right and bottom padding; later property changes do not reapply it.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Core.Helpers.GUI.CommonViews;
using Core.Helpers.GUI.Styles;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(EntryWithCustomPadding), typeof(Brirarel.GUI.Renderers.EntryWithCustomPaddingRenderer))]
namespace Brirarel.GUI.Renderers
{
	public class EntryWithCustomPaddingRenderer : EntryRenderer
	{
		public EntryWithCustomPaddingRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement == null) return;

			Control.SetPadding(Control.PaddingLeft, 0, Control.PaddingRight, Control.PaddingBottom);
        }
	}
}

/*
 * Registers a ListView renderer for CustomListView that adds no behavior of its own; element
 * changes pass straight to the stock ListViewRenderer.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Core.Helpers.GUI.CommonViews.CustomListView), typeof(Brirarel.GUI.Renderers.CustomListViewRenderer))]
namespace Brirarel.GUI.Renderers
{
	public class CustomListViewRenderer : ListViewRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
		{
			base.OnElementChanged(e);
		}

	}
}

/*
 * Declares an attached bindable boolean property, IsImageVisible, on the quick commands panel
 * view. It defaults to true and binds two-way.
 */
using Sharpnado.Presentation.Forms;
using Sharpnado.Presentation.Forms.CustomViews.Tabs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.SmartAssistant.Chat
{
	public partial class QuickCommandsPanelView : ContentView
	{
		public static readonly BindableProperty IsImageVisibleProperty =
			BindableProperty.CreateAttached(nameof(IsImageVisible), typeof(bool), typeof(QuickCommandsPanelView), true, BindingMode.TwoWay);
	}
}

/*
 * Loads a XAML-compiled page that hides the navigation bar and back button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Core.Helpers.GUI.CommonViews;

namespace Core.Helpers.GUI.Agreement
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MetricaAgreementPage : BaseContentPage
	{
		public MetricaAgreementPage()
		{
			InitializeComponent();

			// These settings take effect only when the page is hosted inside a NavigationPage.
			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, false);
		}
	}
}

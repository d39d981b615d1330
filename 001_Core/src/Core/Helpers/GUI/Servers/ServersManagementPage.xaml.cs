/*
 * A Xamarin.Forms page with a navigation bar that asks Prism whether back navigation may proceed,
 * and on each resize recenters its start layout and shows the logo only when tall enough.
 */
using Core.Helpers.GUI.CommonViews;
using Prism;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Servers
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ServersManagementPage : BaseContentPage
	{
		public ServersManagementPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, true);
		}

		protected override bool OnBackButtonPressed()
		{
			NavigationParameters parameters = new NavigationParameters { { "IsNavigatingToBack", true } };
			// Returning true cancels the back press, so back is blocked whenever the navigation
			// check refuses it.
			return !PageUtilities.CanNavigate(this, parameters);
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			const int offsetFlag = 504;
			const int tabsWidthFlag = 400;
			// For example, width 600 gives (600 - 400) / 2 - 20 = 80 on each side, while width 400
			// gives -20, which is replaced by zero.
			var offset = ((width - tabsWidthFlag) / 2.0) - 20;
			StartStackLayout.Margin = offset > 0 ? new Thickness(offset, 0) : new Thickness(0, 0);
			// The logo is hidden when height is below 504.
			LogoImage.IsVisible = height >= offsetFlag;
		}
	}
}

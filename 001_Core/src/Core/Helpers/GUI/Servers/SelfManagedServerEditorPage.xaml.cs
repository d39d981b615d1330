/*
 * Code-behind for a XAML page based on IndentedPage, whose only logic is a constructor that loads
 * its XAML-compiled layout.
 */
using Core.Helpers.GUI.CommonViews;
using Core.Helpers.GUI.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Servers
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelfManagedServerEditorPage : IndentedPage
	{
		#region -------------------------------------------------- Constructors ----------------------------------------------

		public SelfManagedServerEditorPage()
		{
			// Loads the page's markup; any element named in the XAML stays null until this call
			// has run.
			InitializeComponent();
		}

		#endregion
	}
}

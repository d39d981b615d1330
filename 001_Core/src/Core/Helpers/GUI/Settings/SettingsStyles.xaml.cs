/*
 * Code-behind for a resource dictionary whose entries come from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Settings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsStyles : ResourceDictionary
	{
		public SettingsStyles ()
		{
			// Loads the XAML-defined entries; without this call the dictionary stays empty.
			InitializeComponent ();
		}
	}
}

/*
 * Resource dictionary whose entries come from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Styles {

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TextStyles : ResourceDictionary {
		public TextStyles() {
			// Loads the XAML-declared resources into this dictionary.
			InitializeComponent();
		}
	}
}

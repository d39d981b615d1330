/*
 * Code-behind for a XAML-defined content view whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitingDialogView: ContentView
    {
        public WaitingDialogView()
        {
            // Creates the elements declared in the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}

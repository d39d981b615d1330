/*
 * Code-behind for a XAML page based on IndentedPage; it only loads its markup.
 */
using Core.Helpers.GUI.CommonViews;

using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Servers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloudServerEditorPage : IndentedPage
    {
        public CloudServerEditorPage ()
        {
            // Without this call the controls declared in the XAML are never created.
            InitializeComponent();
        }
    }
}

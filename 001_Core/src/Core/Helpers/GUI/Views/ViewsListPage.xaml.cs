/*
 * Defines a page, derived from BaseContentPage, whose XAML layout is compiled at build time.
 */
using Core.Helpers.GUI.CommonViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewsListPage : BaseContentPage
    {
        public ViewsListPage()
        {
            // Loads the controls declared in this page's XAML; without it the page has no content.
            InitializeComponent();
        }
    }
}

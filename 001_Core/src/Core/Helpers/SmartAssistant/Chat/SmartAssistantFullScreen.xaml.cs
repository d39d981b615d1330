/*
 * Code-behind for a page built on BaseContentPage, with its XAML layout compiled at build time.
 */
using Core.Helpers.GUI.CommonViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.SmartAssistant.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmartAssistantFullScreen : BaseContentPage
    {
        public SmartAssistantFullScreen()
        {
            // Builds the XAML-declared elements, so code touching them must come after this call.
            InitializeComponent();
        }
    }
}

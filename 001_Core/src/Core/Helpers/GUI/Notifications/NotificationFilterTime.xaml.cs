/*
 * Code-behind for a Xamarin.Forms page built on BaseContentPage, whose XAML is compiled at build
 * time.
 */
using Core.Helpers.GUI.CommonViews;
using Core.Helpers.Localization;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationFilterTime : BaseContentPage
    {
        public NotificationFilterTime()
        {
            // Creates the controls declared in the paired XAML.
            InitializeComponent();
        }
    }
}

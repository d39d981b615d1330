using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.VideoMonitoring
{
    /// <summary>
    /// The monitoring tab of the main page; its view model is a VideoMonitoringVm.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoMonitoringView : ContentView
    {
        public VideoMonitoringView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called by the main page each time it appears; the view model hears the page itself.
        /// </summary>
        public void OnAppearing()
        {
            ViewsSelector.OnAppearing();
        }
    }
}

namespace Core.Helpers.GUI.Notifications {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class NotificationTreeFilter : global::Core.Helpers.GUI.CommonViews.BaseContentPage {
        public NotificationTreeFilter() {
            this.InitializeComponent();
        }
    }
}

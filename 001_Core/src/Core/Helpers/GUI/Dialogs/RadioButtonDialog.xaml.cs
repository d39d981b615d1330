using System.Linq;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Dialogs
{
    /// <summary>
    /// Bottom sheet with one radio row per option; a tap on a row hands that option to the view
    /// model, which closes the dialog with it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadioButtonDialog : AnimatedDialogView
    {
        public RadioButtonDialog()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            var viewModel = BindingContext as RadioButtonDialogVm;
            // Layout can run before the options arrive, so sizing waits until they do.
            if (viewModel?.SettingsItems == null) return;

            DialogSizeHelper.MeasureSize(this, viewModel.SettingsItems.Count());
        }
    }
}

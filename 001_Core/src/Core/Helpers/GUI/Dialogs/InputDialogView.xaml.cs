/*
 * Dialog view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputDialogView : AnimatedDialogView
    {
        public InputDialogView()
        {
            // Builds the elements declared in the markup.
            this.InitializeComponent();
        }
    }
}

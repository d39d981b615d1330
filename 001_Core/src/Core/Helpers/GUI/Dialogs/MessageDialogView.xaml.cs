/*
 * Dialog view derived from AnimatedDialogView, with its layout defined in XAML compiled at build
 * time.
 */
using Core.Helpers.GUI.Styles;
using Core.Helpers.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
     public partial class MessageDialogView : AnimatedDialogView
    {
        public MessageDialogView()
        {
            // Builds the XAML-defined content; named elements exist only after this call.
            InitializeComponent();
        }
    }
}

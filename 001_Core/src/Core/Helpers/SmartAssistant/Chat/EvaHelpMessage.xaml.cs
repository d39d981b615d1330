/*
 * A chat view that holds a message text, a help text and an image as bindable properties, and
 * loads its compiled XAML layout when constructed.
 */
using Core.Helpers.GUI.CommonViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Core.Helpers.GUI.Styles;

namespace Core.Helpers.SmartAssistant.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EvaHelpMessage : ContentView
    {
        /// <summary>
        /// Registered with CreateAttached rather than Create, yet read and written on this instance
        /// through GetValue/SetValue. The default is null, and OneWay means bindings only push
        /// source values into the view.
        /// </summary>
        public static readonly BindableProperty TextMessageProperty =
            BindableProperty.CreateAttached("TextMessage", typeof(string), typeof(EvaHelpMessage), null,
                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Keep this wrapper a plain GetValue/SetValue pair, because XAML bindings set the
        /// BindableProperty directly and bypass this setter.
        /// </summary>
        public string TextMessage
        {
            get => (string) GetValue(TextMessageProperty);
            set => SetValue(TextMessageProperty, value);
        }

        public static readonly BindableProperty TextMessageHelpProperty =
            BindableProperty.CreateAttached("TextMessageHelp", typeof(string), typeof(EvaHelpMessage), null,
                defaultBindingMode: BindingMode.OneWay);

        public string TextMessageHelp
        {
            get => (string) GetValue(TextMessageHelpProperty);
            set => SetValue(TextMessageHelpProperty, value);
        }

        /// <summary>
        /// Typed as ImageSource, so a plain string given in XAML is converted by ImageSource's type
        /// converter. It stays null until set.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.CreateAttached("ImageSource", typeof(ImageSource), typeof(EvaHelpMessage), null,
                defaultBindingMode: BindingMode.OneWay);

        public ImageSource ImageSource
        {
            get => (ImageSource) GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public EvaHelpMessage()
        {
            // Builds the compiled XAML tree. It must run before any named element of the layout is
            // used.
            InitializeComponent();
        }
    }
}

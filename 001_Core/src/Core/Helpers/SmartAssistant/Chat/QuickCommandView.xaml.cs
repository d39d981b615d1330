/*
 * Declares a view backed by compiled XAML markup that holds a command, its parameter, an icon, a
 * title text and a description as bindable properties, so that callers can set or bind them on the
 * view. Each value is stored through the view's own GetValue and SetValue, and the constructor
 * only loads the markup.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.SmartAssistant.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickCommandView
    {
        #region Props

        #region SelectCommandProperty

        /// <summary>
        /// Registered with CreateAttached rather than Create, but read and written through this
        /// view's own GetValue and SetValue; it stays null until a command is set or bound.
        /// </summary>
        public static readonly BindableProperty SelectCommandProperty = BindableProperty.CreateAttached(nameof(SelectCommand), typeof(ICommand), typeof(QuickCommandView), (object) null);

        public ICommand SelectCommand
        {
            get => (ICommand) GetValue(SelectCommandProperty);
            set => SetValue(SelectCommandProperty, value);
        }

        #endregion

        #region SelectCommandParameterProperty

        /// <summary>
        /// Typed as object so that any value can go along with SelectCommand; it is null by
        /// default.
        /// </summary>
        public static readonly BindableProperty SelectCommandParameterProperty = BindableProperty.CreateAttached(nameof(SelectCommandParameter), typeof(object), typeof(QuickCommandView), (object) null);

        public object SelectCommandParameter
        {
            get => GetValue(SelectCommandParameterProperty);
            set => SetValue(SelectCommandParameterProperty, value);
        }

        #endregion

        #region QuickCommandIconProperty

        public static readonly BindableProperty QuickCommandIconProperty = BindableProperty.CreateAttached(nameof(QuickCommandIcon), typeof(ImageSource), typeof(QuickCommandView), (object) null);

        public ImageSource QuickCommandIcon
        {
            get => (ImageSource) GetValue(QuickCommandIconProperty);
            set => SetValue(QuickCommandIconProperty, value);
        }

        #endregion

        #region TextProperty

        /// <summary>
        /// Text and Description both default to null, not to an empty string.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.CreateAttached(nameof(Text), typeof(string), typeof(QuickCommandView), (object) null);

        public string Text
        {
            get => (string) GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        #endregion

        #region DescriptionProperty

        public static readonly BindableProperty DescriptionProperty = BindableProperty.CreateAttached(nameof(Description), typeof(string), typeof(QuickCommandView), (object) null);

        public string Description
        {
            get => (string) GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        #endregion

        #endregion

        public QuickCommandView()
        {
            // Builds the compiled markup declared for this partial class.
            InitializeComponent();
        }
    }
}

/*
 * Implements a reusable chat input view whose text field, named textMessage, is created by
 * InitializeComponent from the XAML. It exposes bindable properties for the message text, a
 * quick-command flag and three commands. The focus and unfocus methods, and the send handler, all
 * reset the quick-command flag to false after acting on the text field. Sending runs the bound
 * send command and then empties the field.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.SmartAssistant.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextMessageEntry : ContentView
    {
        public TextMessageEntry()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false and binds two-way, so each reset to false made inside this class is
        /// pushed back to a bound source.
        /// </summary>
        public static readonly BindableProperty IsQuickCommandEnabledProperty = BindableProperty.Create(
            propertyName: nameof(IsQuickCommandEnabled),
            returnType: typeof(bool),
            defaultBindingMode: BindingMode.TwoWay,
            declaringType: typeof(TextMessageEntry),
            defaultValue: false,
            propertyChanged: null,
            validateValue: null,
            propertyChanging: null);
        public ICommand SwitchToSpeechInputCommand
        {
            get => (ICommand)GetValue(SwitchToSpeechInputCommandProperty);
            set => SetValue(SwitchToSpeechInputCommandProperty, value);
        }
        /// <summary>
        /// One-way commands come from the binding context and are only invoked or exposed by this
        /// view. Each defaults to null.
        /// </summary>
        public static readonly BindableProperty SwitchToSpeechInputCommandProperty = BindableProperty.Create(
            propertyName: nameof(SwitchToSpeechInputCommand),
            returnType: typeof(ICommand),
            defaultBindingMode: BindingMode.OneWay,
            declaringType: typeof(TextMessageEntry),
            defaultValue: default(ICommand),
            propertyChanged: null,
            validateValue: null,
            propertyChanging: null);

        public ICommand ShowQuickCommandsPanelCommand
        {
            get => (ICommand)GetValue(ShowQuickCommandsPanelCommandProperty);
            set => SetValue(ShowQuickCommandsPanelCommandProperty, value);
        }
        public static readonly BindableProperty ShowQuickCommandsPanelCommandProperty = BindableProperty.Create(
            propertyName: nameof(ShowQuickCommandsPanelCommand),
            returnType: typeof(ICommand),
            defaultBindingMode: BindingMode.OneWay,
            declaringType: typeof(TextMessageEntry),
            defaultValue: default(ICommand),
            propertyChanged: null,
            validateValue: null,
            propertyChanging: null);

        public ICommand SendTextMessageCommand
        {
            get => (ICommand)GetValue(SendTextMessageCommandProperty);
            set => SetValue(SendTextMessageCommandProperty, value);
        }
        public static readonly BindableProperty SendTextMessageCommandProperty = BindableProperty.Create(
            propertyName: nameof(SendTextMessageCommand),
            returnType: typeof(ICommand),
            defaultBindingMode: BindingMode.OneWay,
            declaringType: typeof(TextMessageEntry),
            defaultValue: default(ICommand),
            propertyChanged: null,
            validateValue: null,
            propertyChanging: null);
        public bool IsQuickCommandEnabled
        {
            get => (bool)GetValue(IsQuickCommandEnabledProperty);
            set => SetValue(IsQuickCommandEnabledProperty, value);
        }

        public string TextMessage
        {
            get => (string)GetValue(TextMessageProperty);
            set => SetValue(TextMessageProperty, value);
        }
        /// <summary>
        /// No default value is given, so the text stays null until it is bound or set. Writes made
        /// through this property do not flow back to the source under the default one-way mode.
        /// </summary>
        public static readonly BindableProperty TextMessageProperty = BindableProperty.Create(
            propertyName: nameof(TextMessage),
            returnType: typeof(string),
            declaringType: typeof(TextMessageEntry),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Reads and writes the same bindable value as TextMessage.
        /// </summary>
        public string Message { get => TextMessage; set => TextMessage = value; }

        /// <summary>
        /// Focuses the text field first, then clears the flag. FocusEntry routes here too.
        /// </summary>
        public void FocusKeyboard()
        {
            textMessage.Focus();
            IsQuickCommandEnabled = false;
        }

        public void FocusEntry() => FocusKeyboard();

        public void UnfocusKeyboard()
        {
            textMessage.Unfocus();
            IsQuickCommandEnabled = false;
        }

        /// <summary>
        /// Empties the field and keeps focus on it so typing can resume. The quick-command flag is
        /// left unchanged here.
        /// </summary>
        void OnClearTextButtonClicked(object sender, EventArgs e)
        {
            textMessage.Text = string.Empty;
            textMessage.Focus();
        }

        /// <summary>
        /// The command runs with a null parameter, so it gets no text from this call. Execute runs
        /// before the field is cleared. If no command is bound, nothing runs, but the text is still
        /// cleared and the flag reset.
        /// </summary>
        void OnSendMessage(object sender, EventArgs e)
        {
            SendTextMessageCommand?.Execute(null);
            textMessage.Text = string.Empty;
            IsQuickCommandEnabled = false;
        }
    }
}

using System;
using System.Windows.Input;
using Prism.Services.Dialogs;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Dialogs
{
    /// <summary>
    /// View model for the text prompt dialog; the caller passes the title and the initial text and
    /// reads the entered text from the parameters given back on close.
    /// </summary>
    public class InputDialogVm : BaseViewModel, IDialogAware
    {
        public const string TitleParamName = "Title";

        public const string TextParamName = "Text";

        public event Action<IDialogParameters> RequestClose;

        public InputDialogVm()
        {
            // The text goes back under the key "String", the type name ShowDialogAsync<string>
            // reads; Cancel sends no such key, so the caller gets null.
            YesCommand = new Command(() => RequestClose?.Invoke(new DialogParameters { { "String", Text } }));
            NoCommand = new Command(() => RequestClose?.Invoke(new DialogParameters()));
        }

        public ICommand YesCommand { get; }

        public ICommand NoCommand { get; }

        public string Title
        {
            get => NotifyPropertyGet(() => Title);
            private set => NotifyPropertySet(() => Title, value);
        }

        /// <summary>
        /// Edited through the dialog's entry.
        /// </summary>
        public string Text
        {
            get => NotifyPropertyGet(() => Text);
            set => NotifyPropertySet(() => Text, value);
        }

        public bool CanCloseDialog() { return true; }

        public void OnDialogClosed() { }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            Title = parameters.GetValue<string>(TitleParamName);
            Text = parameters.GetValue<string>(TextParamName);
        }
    }
}

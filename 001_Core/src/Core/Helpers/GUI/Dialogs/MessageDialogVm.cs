/*
 * View model for a Prism dialog that shows a message and reports the user's answer. Prism calls
 * OnDialogOpened with parameters keyed by the three name constants, which fills the bindable
 * properties. Each of the three commands raises RequestClose: yes and no pass a "Boolean" result,
 * while close passes empty parameters.
 */
using System;
using System.Windows.Input;

using Prism.Common;
using Prism.Services.Dialogs;

using Xamarin.Forms;

namespace Core.Helpers.GUI.Dialogs
{
    public class MessageDialogVm : BaseViewModel, IDialogAware
    {
        /// <summary>
        /// Raised with the result parameters. The null-conditional invoke makes a command do
        /// nothing when no handler is attached.
        /// </summary>
        public event Action<IDialogParameters> RequestClose;

        public MessageDialogVm()
        {
            YesCommand = new Command(
                o =>
                {
                    DialogParameters resultParameters = new DialogParameters();
                    resultParameters.Add("Boolean", true);

                    RequestClose?.Invoke(resultParameters);
                });

            NoCommand = new Command(
                o =>
                {
                    DialogParameters resultParameters = new DialogParameters();
                    resultParameters.Add("Boolean", false);

                    RequestClose?.Invoke(resultParameters);
                });

            // Closing carries no "Boolean" entry, so the caller can tell a dismissal apart from a
            // yes or no answer.
            CloseCommand = new Command(o => RequestClose?.Invoke(new DialogParameters()));
        }

        public ICommand YesCommand { get; }

        public ICommand CloseCommand { get; }

        public ICommand NoCommand { get; }

        public MessageDialogType MessageType
        {
            get => NotifyPropertyGet(() => MessageType);
            // The private setter means values arrive only through OnDialogOpened.
            private set => NotifyPropertySet(() => MessageType, value);
        }

        public string Message
        {
            get => NotifyPropertyGet(() => Message);
            private set => NotifyPropertySet(() => Message, value);
        }

        public bool IsYesNoStyle
        {
            get => NotifyPropertyGet(() => IsYesNoStyle);
            private set => NotifyPropertySet(() => IsYesNoStyle, value);
        }

        public const string MessageTypeParamName = "MessageType";

        public const string MessageParamName = "Message";

        public const string IsYesNoStyleParamName = "IsYesNoStyle";

        /// <summary>
        /// The dialog can close at any time.
        /// </summary>
        public bool CanCloseDialog() { return true; }

        public void OnDialogClosed() { }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // The caller must build its parameters with these same constant keys.
            MessageType = parameters.GetValue<MessageDialogType>(MessageTypeParamName);
            Message = parameters.GetValue<string>(MessageParamName);
            IsYesNoStyle = parameters.GetValue<bool>(IsYesNoStyleParamName);
        }
    }
}

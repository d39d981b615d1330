/*
 * Wraps the dialog service in awaitable calls for menus, radio choices, confirmations, messages,
 * wait screens and text prompts, plus a toast shortcut. Each method builds a fresh parameter set
 * with the keys for its named dialog and hands it to the DialogExtensions helpers, which turn the
 * close callback into a task. Typed results come back under the simple name of the result type.
 */
using Core.Helpers.GUI.Dialogs;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Core.Helpers.Services
{
    public class CustomDialogService : ICustomDialogService
    {
        private readonly IDialogService _dialogService;
        private readonly IToastNotifications _toastNotifications;

        public CustomDialogService(IDialogService dialogService, IToastNotifications toastNotifications)
        {
            _dialogService = dialogService;
            _toastNotifications = toastNotifications;
        }

        public async Task<MenuItem> ShowActionSheetDialogAsync(IEnumerable<MenuItem> menuItems)
        {
            IDialogParameters parameters = new DialogParameters();
            parameters.Add("MenuItems", menuItems); 
            parameters.Add("closeOnBackgroundTapped", true);

            // The awaited value is the result parameter the dialog sets under the key "MenuItem",
            // or null if it closes with no parameters.
            return await _dialogService.ShowDialogAsync<MenuItem>("MenuDialogView", parameters);
        }

        public async Task<RadioButtonItem> ShowRadioButtonsDialogAsync(IEnumerable<RadioButtonItem> radioItems)
        {
            IDialogParameters parameters = new DialogParameters();
            parameters.Add("SettingsItems", radioItems);
            parameters.Add("closeOnBackgroundTapped", true);

            // The awaited value is read from the closing parameters under the key
            // "RadioButtonItem".
            return await _dialogService.ShowDialogAsync<RadioButtonItem>("RadioButtonDialog", parameters);
        }

        /// <summary>
        /// Reuses the message dialog in yes/no style, always with the Info type. The answer is read
        /// under the key "Boolean", and it is false when the dialog closes with no parameters.
        /// </summary>
        public async Task<bool> ShowConfirmAsync(string message)
        {
            IDialogParameters parameters = new DialogParameters();
            parameters.Add("MessageType", MessageDialogType.Info);
            parameters.Add("Message", message);
            parameters.Add("IsYesNoStyle", true);

            return await _dialogService.ShowDialogAsync<bool>("MessageDialogView", parameters);
        }

        public async Task ShowMessageAsync(MessageDialogType messageType, string message)
        {
            IDialogParameters parameters = new DialogParameters();
            parameters.Add("MessageType", messageType);
            parameters.Add("Message", message);
            parameters.Add("IsYesNoStyle", false);

            // Completes with no value. The await throws if the dialog closes with an "Exception"
            // entry in its parameters.
            await _dialogService.ShowDialogAsync("MessageDialogView", parameters);
        }

        /// <summary>
        /// This method never runs the operation itself. It only passes the delegates to the dialog,
        /// and the await completes when that dialog closes.
        /// </summary>
        public async Task ShowWaitOperationAsync(Func<CancellationToken, Task> longOperation, bool isCancellable, Func<Task> completionOperation = null)
        {
            IDialogParameters parameters = new DialogParameters();
            parameters.Add("IsCancelableParamName", isCancellable);
            parameters.Add("longOperation", longOperation);

            // When null, the key is absent from the parameters rather than present with a null
            // value.
            if (completionOperation != null)
                parameters.Add("completionOperation", completionOperation);

            await _dialogService.ShowDialogAsync("WaitingDialogView", parameters);
        }

        public async Task<string> ShowPromptAsync(string title, string initialValue)
        {
            IDialogParameters parameters = new DialogParameters();
            parameters.Add("Title", title);
            parameters.Add("Text", initialValue);

            // The entered text is read from the closing parameters under the key "String".
            return await _dialogService.ShowDialogAsync<string>("InputDialogView", parameters);
        }

        /// <summary>
        /// The main-thread task is not awaited, so this returns before the toast shows, and any
        /// exception from showing it is not observed here.
        /// </summary>
        public void ShowToast(string message)
        {
            MainThread.InvokeOnMainThreadAsync(() =>
                                               {
                                                   _toastNotifications.ShowToast(message);
                                               });
        }
    }
}

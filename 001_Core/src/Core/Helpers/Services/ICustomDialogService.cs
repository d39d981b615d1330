/*
 * Dialog service. Action sheets and radio lists return the chosen item, confirm returns a bool,
 * and prompts return a string; messages and toasts only show text.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Core.Helpers.GUI.Dialogs;

namespace Core.Helpers.Services {
  public interface ICustomDialogService {
    Task<MenuItem> ShowActionSheetDialogAsync(IEnumerable<MenuItem> menuItems);
    Task<RadioButtonItem> ShowRadioButtonsDialogAsync(IEnumerable<RadioButtonItem> radioItems);
    Task<bool> ShowConfirmAsync(string message);
    Task ShowMessageAsync(MessageDialogType messageType, string message);

    /// <summary>
    /// Runs a long operation with a cancellation token, either cancellable or not, plus an optional
    /// completion operation that defaults to null.
    /// </summary>
    Task ShowWaitOperationAsync(
      Func<CancellationToken, Task> longOperation,
      bool isCancellable,
      Func<Task> completionOperation = null);

    Task<string> ShowPromptAsync(string title, string initialValue);
    void ShowToast(string message);
  }
}

/*
 * View model for a Prism dialog that runs a long operation off the UI thread while the dialog is
 * shown, then closes it. OnDialogOpened reads the operation, an optional completion step and the
 * cancelable flag from the dialog parameters, and Cancel trips the shared token and closes at
 * once. Closing goes through RequestClose, and OnDialogClosed disposes the token source.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Core.Helpers.Logging;
using Prism.Services.Dialogs;
using Xamarin.Essentials;

namespace Core.Helpers.GUI.Dialogs
{
    public class WaitingDialogVm : BaseViewModel, IDialogAware
    {
        public const string IsCancelableParamName = "IsCancelableParamName";
        public const string LongOperationParamName = "longOperation";
        public const string CompletionOperationParamName = "completionOperation";

        private readonly ILogger _logger;
        /// <summary>
        /// One source per dialog instance; Cancel and the background task share it, and
        /// OnDialogClosed disposes it.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public WaitingDialogVm(ILogger logger)
        {
            _logger = logger;
            CancelCommand = new Command(Cancel);
        }

        public event Action<IDialogParameters> RequestClose;

        public ICommand CancelCommand { get; }

        public bool IsCancelable
        {
            get => NotifyPropertyGet(() => IsCancelable);
            private set => NotifyPropertySet(() => IsCancelable, value);
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
            _cancellationTokenSource.Dispose();
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            IsCancelable = parameters.GetValue<bool>(IsCancelableParamName);
            var longOperation = parameters.GetValue<Func<CancellationToken, Task>>(LongOperationParamName);
            var completionOperation = parameters.GetValue<Func<Task>>(CompletionOperationParamName);

            // Runs on the thread pool so the dialog stays responsive; the completion step and
            // RequestClose are marshalled back to the main thread.
            Task.Run(async () =>
            {
                try
                {
                    var token = _cancellationTokenSource.Token;

                    await longOperation(token);

                    // If Cancel ran meanwhile, it has already requested the close, so this path
                    // closes nothing; an OperationCanceledException from this token is swallowed
                    // below for the same reason.
                    if (!token.IsCancellationRequested)
                    {
                        if (completionOperation != null)
                        {
                            // From here on the user can no longer cancel; the completion step is
                            // still skipped if cancellation arrived just before it runs.
                            IsCancelable = false;
                            await MainThread.InvokeOnMainThreadAsync(() => token.IsCancellationRequested ? Task.FromResult(false) : completionOperation());
                        }

                        // Success closes the dialog with empty parameters.
                        await MainThread.InvokeOnMainThreadAsync(() => { RequestClose?.Invoke(new DialogParameters()); });
                    }
                }
                catch (OperationCanceledException) when (_cancellationTokenSource.IsCancellationRequested)
                {
                    // ignored
                }
                catch (Exception ex)
                {
                    // Any other failure closes the dialog with the exception under the "Exception"
                    // key, so the caller can inspect it.
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        RequestClose?.Invoke(new DialogParameters
                        {
                            {"Exception", ex}
                        });
                    });
                }
            });
        }

        private void Cancel()
        {
            // Repeated taps do nothing after the first.
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            try
            {
                _cancellationTokenSource.Cancel();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "a7d42d24-cb09-4fc9-a257-5d287c2beedd", "error while cancel long task");
            }

            RequestClose?.Invoke(new DialogParameters());
        }
    }
}

/*
 * Adapts the callback-based ShowDialog into tasks. Each overload creates a TaskCompletionSource,
 * completes it from the close callback and returns its task, so callers await the dialog closing.
 * A failure thrown synchronously by ShowDialog itself also ends up as a faulted task, not as an
 * exception from the call.
 */
using System;
using System.Threading.Tasks;
using Prism.Services.Dialogs;

namespace Core.Helpers.Services
{
    public static class DialogExtensions
    {
        /// <summary>
        /// The result is read from the closing parameters under typeof(T).Name. A dialog returning
        /// a MenuItem must set the key "MenuItem", and one returning bool must set "Boolean". With
        /// no parameters at all, the task yields default(T), for example false or null.
        /// </summary>
        public static Task<T> ShowDialogAsync<T>(this IDialogService dialogService, string name,
                                                 IDialogParameters parameters)
        {
            var taskCompletionSource = new TaskCompletionSource<T>();
            try
            {
                dialogService.ShowDialog(name, parameters, result =>
                                                           {
                                                               // A dialog-reported exception faults the task and
                                                               // skips the result lookup.
                                                               if (result.Exception != null)
                                                               {
                                                                   taskCompletionSource.SetException(result.Exception);
                                                                   return;
                                                               }

                                                               taskCompletionSource.SetResult(
                                                                   result.Parameters != null
                                                                       ? result.Parameters.GetValue<T>(typeof(T).Name)
                                                                       : default(T));
                                                           });
            }
            catch (Exception e)
            {
                // Catches anything ShowDialog throws before returning, so the caller sees it when
                // awaiting rather than at the call.
                taskCompletionSource.SetException(e);
            }

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Completes with no value. Besides result.Exception, it treats an "Exception" entry in the
        /// closing parameters as a failure, which the typed overload does not check.
        /// </summary>
        public static Task ShowDialogAsync(this IDialogService dialogService, string name,
                                           IDialogParameters parameters)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();
            try
            {
                dialogService.ShowDialog(name, parameters, result =>
                                                           {
                                                               if (result.Exception != null)
                                                               {
                                                                   taskCompletionSource.SetException(result.Exception);
                                                                   return;
                                                               }

                                                               var dialogParameters = result.Parameters;
                                                               // The key test comes first, so a dialog that closes
                                                               // without that entry completes normally.
                                                               if (dialogParameters != null &&
                                                                   dialogParameters.ContainsKey(CustomDialogParameters.ExceptionParametersName))
                                                               {
                                                                   var exception = dialogParameters.GetValue<Exception>(CustomDialogParameters.ExceptionParametersName);
                                                                   taskCompletionSource.SetException(exception);
                                                                   return;
                                                               }

                                                               // The returned Task is this Task<bool> seen as a
                                                               // plain Task, so callers never read this true value.
                                                               taskCompletionSource.SetResult(true);
                                                           });
            }
            catch (Exception e)
            {
                taskCompletionSource.SetException(e);
            }

            return taskCompletionSource.Task;
        }
    }
}

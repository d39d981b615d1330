// Stand-in for Xamarin.Essentials, written from the project's calls: work handed to the Xamarin.Forms
// main thread. Without a Forms host (no platform services set) the work runs inline.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>Runs at once when already on the main thread (or with no Forms host), else posts.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (OnMainThread()) action();
            else Device.BeginInvokeOnMainThread(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            return InvokeOnMainThreadAsync<bool>(() =>
            {
                action();
                return true;
            });
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            if (funcTask == null) throw new ArgumentNullException(nameof(funcTask));
            return InvokeOnMainThreadAsync<Task>(funcTask).Unwrap();
        }

        /// <summary>The task completes when the delegate has run, and carries its exception if it threw.</summary>
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            void Run()
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }
            if (OnMainThread()) Run();
            else Device.BeginInvokeOnMainThread(Run);
            return done.Task;
        }

        static bool OnMainThread()
        {
            try
            {
                return Device.PlatformServices == null || !Device.IsInvokeRequired;
            }
            catch (InvalidOperationException)
            {
                // Forms.Init has not run: there is no main thread to go to.
                return true;
            }
        }
    }
}

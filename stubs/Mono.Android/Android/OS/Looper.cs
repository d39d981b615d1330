// Stands in for Android.OS.Looper and Handler of Mono.Android: the app's main thread. A dedicated
// thread ("main") runs posted work one item after another, with a SynchronizationContext that posts
// back to it, so awaits started there continue there, as on Android's main looper.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Lazy<Looper> Main = new Lazy<Looper>(() => new Looper());

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        private Looper()
        {
            _thread = new Thread(Loop) { Name = "main", IsBackground = true };
            _thread.Start();
        }

        public static Looper MainLooper => Main.Value;

        /// <summary>The main looper on the main thread; other threads have none.</summary>
        public static Looper MyLooper() => Main.IsValueCreated && Main.Value.IsCurrentThread ? Main.Value : null;

        internal bool IsCurrentThread => Thread.CurrentThread == _thread;

        internal static bool OnMainThread => MyLooper() != null;

        internal void Enqueue(Action action) => _queue.Add(action ?? throw new ArgumentNullException(nameof(action)));

        /// <summary>Runs the action on the main thread and waits for it; inline when already there.</summary>
        internal static void RunOnMain(Action action)
        {
            var main = MainLooper;
            if (main.IsCurrentThread)
            {
                action();
                return;
            }
            System.Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                main.Enqueue(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (System.Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// An exception a posted item lets through would end the app on Android; here it is
        /// logged as the runtime logs it, also on standard error, and the loop goes on with the next item.
        /// </summary>
        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (System.Exception e)
                {
                    Android.Util.Log.Error("AndroidRuntime", "FATAL EXCEPTION: main\n" + e);
                    Console.Error.WriteLine("E/AndroidRuntime: FATAL EXCEPTION: main\n" + e);
                }
            }
        }

        private sealed class MainThreadSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public MainThreadSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => RunOnMain(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>Posts work to a looper's thread, at once or after a delay.</summary>
    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        public bool Post(Action action)
        {
            _looper.Enqueue(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            if (delayMillis <= 0)
                return Post(action);
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                _looper.Enqueue(action);
            });
            timer.Change(delayMillis, Timeout.Infinite);
            return true;
        }
    }
}

// Stands in for Android.App's Activity and Application of Mono.Android. Starting an activity
// creates it and runs its lifecycle on the main thread as Android does (OnCreate with the intent
// set, OnStart, OnPostCreate, OnResume, then the options menu); Finish runs OnPause, OnStop and
// OnDestroy and hands the result to the activity that asked for it. Nothing is drawn: the content
// view is a tree of views in the window's decor view.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        private static Application _current;

        public Application()
        {
            _current = this;
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            _current = this;
        }

        /// <summary>The app's context: the Application the host made (a plain one if none).</summary>
        public static Context Context => _current ?? (_current = new Application());

        internal static Application Current => (Application)Context;

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public virtual void OnTrimMemory(TrimMemory level)
        {
        }
    }

    public enum TrimMemory
    {
        UiHidden = 20
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class Activity : ContextThemeWrapper
    {
        /// <summary>The last implicit intent started (a mail, a web page), as the system received it.</summary>
        public static Intent LastImplicitIntent { get; private set; }

        /// <summary>Live activities, oldest first: the one task the app runs in.</summary>
        private static readonly List<Activity> Running = new List<Activity>();

        private Window _window;
        private IMenu _optionsMenu;
        private Activity _caller;
        private int _requestCode = -1;
        private Result _resultCode = Result.Canceled;
        private Intent _resultData;
        private bool _finished;

        public Activity()
        {
        }

        public Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Intent Intent { get; set; }

        public Application Application => Application.Current;

        public Window Window => _window ?? (_window = new Window(this));

        public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        public virtual MenuInflater MenuInflater => new MenuInflater(this);

        public virtual ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public string Title { get; set; }

        public bool IsFinishing => _finished;

        internal static IReadOnlyList<Activity> Live
        {
            get
            {
                lock (Running)
                    return Running.ToList();
            }
        }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public virtual void SetContentView(int layoutResID)
        {
            var content = Window.Content;
            content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, content, true);
        }

        public virtual void SetContentView(View view)
        {
            var content = Window.Content;
            content.RemoveAllViews();
            content.AddView(view);
        }

        /// <summary>At once when called on the main thread, else posted to it.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.OnMainThread) action();
            else Looper.MainLooper.Enqueue(action);
        }

        public void StartActivityForResult(Intent intent, int requestCode) => Launch(this, intent, requestCode);

        public virtual void InvalidateOptionsMenu()
        {
            if (_optionsMenu == null || _finished) return;
            _optionsMenu.Clear();
            OnCreateOptionsMenu(_optionsMenu);
        }

        /// <summary>Ends this activity: pause, stop and destroy on the main thread; the caller gets the result.</summary>
        public virtual void Finish()
        {
            if (_finished) return;
            _finished = true;
            Looper.MainLooper.Enqueue(() =>
            {
                OnPause();
                OnStop();
                OnDestroy();
                lock (Running)
                    Running.Remove(this);
                _caller?.OnActivityResult(_requestCode, _resultCode, _resultData);
            });
        }

        /// <summary>Finishes this activity and those below it in the task.</summary>
        public void FinishAffinity()
        {
            foreach (var activity in Live.AsEnumerable().Reverse())
                activity.Finish();
        }

        /// <summary>The activity joins the app's task here, as every OnCreate must call it.</summary>
        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
            lock (Running)
                if (!Running.Contains(this))
                    Running.Add(this);
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>
        /// What Android does for startActivity: an explicit intent names the activity class; it is
        /// created and taken to the resumed state on the main thread. No activity here handles an
        /// implicit intent (a browser, a mail app), so that throws as on a device without one,
        /// once the intent is kept as the last one the system received.
        /// </summary>
        internal static void Launch(Context from, Intent intent, int requestCode)
        {
            if (intent?.Component == null)
            {
                LastImplicitIntent = intent;
                throw new ActivityNotFoundException("No Activity found to handle " + intent?.Action);
            }
            if (!typeof(Activity).IsAssignableFrom(intent.Component))
                throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.Component.FullName);
            Looper.MainLooper.Enqueue(() =>
            {
                var activity = (Activity)System.Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                activity._caller = requestCode >= 0 ? from as Activity : null;
                activity._requestCode = requestCode;
                activity.OnCreate(null);
                activity.OnStart();
                activity.OnPostCreate(null);
                activity.OnResume();
                activity._optionsMenu = new Menu(activity);
                activity.OnCreateOptionsMenu(activity._optionsMenu);
            });
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        /// <summary>The app runs one task, based on its oldest live activity.</summary>
        public IList<AppTask> AppTasks
        {
            get
            {
                var base_ = Activity.Live.FirstOrDefault();
                return base_ == null ? new List<AppTask>() : new List<AppTask> { new AppTask(new ComponentName(base_.GetType().FullName)) };
            }
        }

        public sealed class AppTask : Java.Lang.Object
        {
            internal AppTask(ComponentName baseActivity)
            {
                TaskInfo = new RecentTaskInfo(baseActivity);
            }

            public RecentTaskInfo TaskInfo { get; }
        }

        public sealed class RecentTaskInfo : Java.Lang.Object
        {
            internal RecentTaskInfo(ComponentName baseActivity)
            {
                BaseActivity = baseActivity;
            }

            public ComponentName BaseActivity { get; }
        }
    }
}

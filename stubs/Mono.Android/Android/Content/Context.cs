// Stands in for Android.Content's Context, ContextWrapper, BroadcastReceiver and IntentFilter of
// Mono.Android. Every context shares one app: its resources, its shared preferences (kept by
// Xamarin.Essentials' Preferences, in files under the app's data folder) and its system services.
// Broadcasts reach the receivers registered for their action, on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        internal const string WindowService = "window";

        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();
        private static readonly Dictionary<string, Java.Lang.Object> Services = new Dictionary<string, Java.Lang.Object>();

        protected Context()
        {
        }

        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public virtual Resources Resources => Resources.App;

        /// <summary>The app's package, as Properties/AndroidManifest.xml names it.</summary>
        public string PackageName => "brirarel.android";

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);

        /// <summary>The app's files folder on external storage: "files" (or files/type) in the data folder.</summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "files", type ?? string.Empty);
            return new Java.IO.File(System.IO.Directory.CreateDirectory(dir).FullName);
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            if (name == LayoutInflaterService)
                return new LayoutInflater(this);
            lock (Services)
            {
                if (!Services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        ActivityService => new ActivityManager(),
                        NotificationService => new NotificationManager(),
                        PowerService => new PowerManager(),
                        WindowService => new WindowManagerImpl(),
                        _ => null
                    };
                    if (service != null)
                        Services[name] = service;
                }
                return service;
            }
        }

        /// <summary>Without a theme's attributes, only what the attribute set itself holds.</summary>
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray(set, attrs);

        public virtual void StartActivity(Intent intent) => Activity.Launch(this, intent, -1);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
                Receivers.Add((receiver, filter));
            // Always null here; Android returns the last sticky broadcast that matches the filter,
            // if there is one.
            return null;
        }

        /// <summary>Only this process sends broadcasts here, so the flags change nothing.</summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ReceiverFlags flags) =>
            RegisterReceiver(receiver, filter);

        /// <summary>Each receiver registered for the intent's action gets it on the main thread.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (Receivers)
                targets = Receivers.Where(r => r.Filter.Matches(intent)).Select(r => r.Receiver).ToList();
            foreach (var receiver in targets)
                Looper.MainLooper.Enqueue(() => receiver.OnReceive(this, intent));
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }
    }

    [Flags]
    public enum ReceiverFlags
    {
        Exported = 2,
        NotExported = 4
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly HashSet<string> _actions = new HashSet<string>();

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        /// <summary>
        /// Only the action is compared; Android's IntentFilter also requires the intent's
        /// categories and data to match, so an intent carrying data or categories can match here
        /// but not on a device.
        /// </summary>
        internal bool Matches(Intent intent) => intent.Action != null && _actions.Contains(intent.Action);
    }

    public class ComponentName : Java.Lang.Object
    {
        internal ComponentName(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; }
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
    }

    public interface IDialogInterfaceOnShowListener : Android.Runtime.IJavaObject
    {
        void OnShow(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

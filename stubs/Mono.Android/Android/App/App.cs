// Stands in for the rest of Android.App in Mono.Android: dialogs (the first show runs OnCreate;
// nothing is drawn, and no one picks an item or presses a button), notifications (the manager keeps
// its channels and the notifications posted), pending intents (sent, they start their activity),
// services and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private readonly FrameLayout _content;
        private IDialogInterfaceOnShowListener _onShow;
        private bool _created;

        public Dialog(Context context) : this(context, 0)
        {
        }

        public Dialog(Context context, int themeResId)
        {
            Context = context;
            _content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
        }

        public Context Context { get; }

        private bool IsShowing { get; set; }

        public event EventHandler DismissEvent;

        /// <summary>
        /// The flag is dropped here; on Android it decides whether the back key can cancel the
        /// dialog.
        /// </summary>
        public void SetCancelable(bool flag)
        {
        }

        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        /// <summary>
        /// The title is dropped here, where Android shows it at the top of the dialog.
        /// </summary>
        public void SetTitle(string title)
        {
        }

        public void SetOnShowListener(IDialogInterfaceOnShowListener listener) => _onShow = listener;

        public void SetContentView(int layoutResID)
        {
            _content.RemoveAllViews();
            new LayoutInflater(Context).Inflate(layoutResID, _content, true);
        }

        public void SetContentView(View view)
        {
            _content.RemoveAllViews();
            _content.AddView(view);
        }

        public View FindViewById(int id) => _content.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => _content.FindViewById<T>(id);

        /// <summary>The first show runs OnCreate; the show listener hears of each show.</summary>
        public virtual void Show()
        {
            EnsureCreated(null);
            IsShowing = true;
            // Unlike Android, a second Show while the dialog is already showing calls the listener
            // again; Android's Show returns early in that case.
            _onShow?.OnShow(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        internal void EnsureCreated(Bundle savedInstanceState)
        {
            if (_created) return;
            _created = true;
            OnCreate(savedInstanceState);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }
    }

    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;

            public Builder(Context context)
            {
                _context = context;
            }

            public Builder SetCancelable(bool cancelable) => this;

            /// <summary>The items are a list the user picks from; nobody picks here.</summary>
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => this;

            public AlertDialog Create() => new AlertDialog(_context);
        }
    }

    /// <summary>A date picker the user never answers here: the listener is only kept.</summary>
    public class DatePickerDialog : AlertDialog
    {
        /// <summary>
        /// The callback and the starting date are dropped, so no date ever comes back; Android's
        /// dialog opens on that date and hands the chosen one to the callback.
        /// </summary>
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int month, int dayOfMonth)
            {
                Year = year;
                Month = month;
                DayOfMonth = dayOfMonth;
            }

            public int Year { get; }
            public int Month { get; }
            public int DayOfMonth { get; }
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        /// <summary>
        /// As with the date picker, the callback, the time and the clock format are dropped here.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }

    public class Service : ContextWrapper
    {
    }

    public sealed class Notification : Java.Lang.Object
    {
        internal Notification()
        {
        }

        /// <summary>What a tap on the notification starts.</summary>
        public PendingIntent ContentIntent { get; set; }
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    public enum NotificationPriority
    {
        Default = 0,
        High = 1
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The name and importance are dropped; Android's channel keeps both.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }
    }

    /// <summary>Keeps the channels and the notifications posted; the status bar here shows nothing.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        private readonly Dictionary<int, Notification> _posted = new Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // A channel whose id is already known is ignored here, where Android updates the
            // existing channel's name and description.
            lock (_channels)
                if (!_channels.ContainsKey(channel.Id))
                    _channels[channel.Id] = channel;
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_channels)
                return _channels.TryGetValue(channelId, out var channel) ? channel : null;
        }

        public void Notify(int id, Notification notification)
        {
            lock (_posted)
                _posted[id] = notification;
        }

        public Android.Service.Notification.StatusBarNotification[] GetActiveNotifications()
        {
            lock (_posted)
                return _posted.Select(p => new Android.Service.Notification.StatusBarNotification(p.Key, p.Value)).ToArray();
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        CancelCurrent = 0x10000000
    }

    /// <summary>An intent the system would start later, when the user taps the notification.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly Context _context;
        private readonly Intent _intent;

        private PendingIntent(Context context, Intent intent)
        {
            _context = context;
            _intent = intent;
        }

        /// <summary>
        /// The request code and flags are ignored, and each call gives a new object; Android uses
        /// them to match an existing pending intent and can update or cancel it.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);

        /// <summary>Starts the activity as its creator would.</summary>
        public void Send() => _context.StartActivity(_intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool HardwareAccelerated { get; set; }
        public bool LargeHeap { get; set; }
        public Type ManageSpaceActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }
}

// Stands in for the Android Support libraries' activity, fragment, dialog and notification classes
// of Mono.Android's bindings (Android.Support.V4.App, V4.Content, V7.App, Design.Widget). Fragments
// are attached as Android's FragmentManager attaches them, on the main thread when the transaction
// is committed: OnAttach, OnCreate, OnCreateView (the view put in its container), OnViewCreated.
// A dialog fragment's dialog gets its view and is shown, and its dismissal reaches the fragment's
// OnDismiss; nothing is drawn. A local broadcast reaches the receivers registered for its action on
// the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class FragmentActivity : Activity
    {
        private FragmentManager _fragmentManager;

        public FragmentActivity()
        {
        }

        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public FragmentManager SupportFragmentManager => _fragmentManager ?? (_fragmentManager = new FragmentManager(this));
    }

    public class Fragment : Java.Lang.Object
    {
        public Fragment()
        {
        }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Bundle Arguments { get; set; }

        public Context Context { get; private set; }

        public FragmentActivity Activity => Context as FragmentActivity;

        public Resources Resources => (Context ?? Application.Context).Resources;

        public bool RetainInstance { get; set; }

        public View View { get; private set; }

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnDestroy()
        {
        }

        internal void Attach(Context context, ViewGroup container)
        {
            Context = context;
            OnAttach(context);
            // Every Bundle given during this attach is null, so a fragment always starts without
            // saved state, which Android does only on its first creation.
            OnCreate(null);
            OnCreatingView();
            View = OnCreateView(new LayoutInflater(context), container, null);
            if (View != null)
            {
                container?.AddView(View);
                OnViewCreated(View, null);
            }
        }

        /// <summary>What the fragment makes between OnCreate and OnCreateView.</summary>
        internal virtual void OnCreatingView()
        {
        }

        internal void Detach()
        {
            if (View?.Parent is ViewGroup parent)
                parent.RemoveView(View);
            // Only OnDestroy runs here, and Context stays set; Android also calls OnPause, OnStop,
            // OnDestroyView and OnDetach around it.
            OnDestroy();
            View = null;
        }
    }

    public class DialogFragment : Fragment
    {
        public DialogFragment()
        {
        }

        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private FragmentManager _manager;
        private string _tag;

        public Dialog Dialog { get; private set; }

        public bool Cancelable { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Context);

        /// <summary>Attached on the main thread as the manager commits it; its dialog is then shown.</summary>
        public void Show(FragmentManager manager, string tag) => manager.Post(() =>
        {
            (_manager, _tag) = (manager, tag);
            manager.Tagged[tag ?? string.Empty] = this;
            Attach(manager.Context, null);
            Dialog.SetCancelable(Cancelable);
            if (View != null)
                Dialog.SetContentView(View);
            Dialog.Show();
        });

        /// <summary>As on Android, the dialog is made before the view, which may use it.</summary>
        internal override void OnCreatingView()
        {
            Dialog = OnCreateDialog(null);
            Dialog.DismissEvent += (sender, args) => OnDismiss(Dialog);
        }

        /// <summary>As on Android, the fragment hears its dialog's dismissal, whatever closed it.</summary>
        public virtual void OnDismiss(IDialogInterface dialog)
        {
        }

        /// <summary>
        /// This detaches at once; Android's dismiss removes the fragment through a transaction
        /// committed to run later on the main thread.
        /// </summary>
        public void Dismiss()
        {
            Dialog?.Dismiss();
            Detach();
            _manager?.Tagged.Remove(_tag ?? string.Empty);
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly Dictionary<int, Fragment> _byContainer = new Dictionary<int, Fragment>();

        internal FragmentManager(Context context)
        {
            Context = context;
        }

        internal Context Context { get; }

        /// <summary>The dialog fragments shown and not dismissed, by their tag.</summary>
        internal Dictionary<string, Fragment> Tagged { get; } = new Dictionary<string, Fragment>();

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => Tagged.TryGetValue(tag ?? string.Empty, out var fragment) ? fragment : null;

        internal void Post(Action action) => Looper.MainLooper.Enqueue(action);

        internal void Replace(int containerViewId, Fragment fragment)
        {
            if (_byContainer.TryGetValue(containerViewId, out var old))
                old.Detach();
            _byContainer[containerViewId] = fragment;
            var container = (Context as Activity)?.FindViewById<ViewGroup>(containerViewId)
                ?? throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + containerViewId.ToString("x") + " for fragment " + fragment.GetType().Name);
            fragment.Attach(Context, container);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private readonly List<Action> _operations = new List<Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _operations.Add(() => _manager.Replace(containerViewId, fragment));
            return this;
        }

        /// <summary>The operations run later on the main thread, as Android runs a commit.</summary>
        public int Commit()
        {
            // Operations added after this Commit are not run, and a second Commit posts all of
            // them again, where Android throws IllegalStateException on a second commit.
            var operations = _operations.ToArray();
            _manager.Post(() => Array.ForEach(operations, operation => operation()));
            // Always 0 here; Android returns a negative number when the transaction was not added
            // to the back stack.
            return 0;
        }
    }

    public static class NotificationCompat
    {
        public abstract class Style : Java.Lang.Object
        {
        }

        public class InboxStyle : Style
        {
            public InboxStyle AddLine(string cs) => this;

            public InboxStyle SetSummaryText(string cs) => this;
        }

        public class Builder : Java.Lang.Object
        {
            private PendingIntent _contentIntent;

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string title) => this;
            public Builder SetContentText(string text) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent)
            {
                _contentIntent = intent;
                return this;
            }

            public Builder SetDefaults(int defaults) => this;
            public Builder SetLargeIcon(Bitmap icon) => this;
            public Builder SetPriority(int pri) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetStyle(Style style) => this;
            public Builder SetVibrate(long[] pattern) => this;

            /// <summary>
            /// Only the content intent reaches the notification; the title, text, icons, style,
            /// priority and channel id are dropped, though Android's builder keeps them all.
            /// </summary>
            public Notification Build() => new Notification { ContentIntent = _contentIntent };
        }
    }
}

namespace Android.Support.V4.Content
{
    /// <summary>In-app broadcasts: each receiver registered for the action gets it on the main thread.</summary>
    public class LocalBroadcastManager : Java.Lang.Object
    {
        private static readonly LocalBroadcastManager Instance = new LocalBroadcastManager();

        private readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _receivers = new List<(BroadcastReceiver, IntentFilter)>();

        public static LocalBroadcastManager GetInstance(Context context) => Instance;

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers)
                _receivers.Add((receiver, filter));
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers)
                _receivers.RemoveAll(r => r.Receiver == receiver);
        }

        /// <summary>False when no receiver is registered for it.</summary>
        public bool SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (_receivers)
                targets = _receivers.Where(r => r.Filter.Matches(intent)).Select(r => r.Receiver).ToList();
            foreach (var receiver in targets)
                Looper.MainLooper.Enqueue(() => receiver.OnReceive(Application.Context, intent));
            return targets.Count > 0;
        }
    }
}

namespace Android.Support.V4.Content.Res
{
    public static class ResourcesCompat
    {
        /// <summary>
        /// The theme is ignored; Android's version uses it to resolve theme attributes in the
        /// color.
        /// </summary>
        public static int GetColor(Resources res, int id, Resources.Theme theme) => res.GetColor(id);
    }
}

namespace Android.Content.Res
{
    public partial class Resources
    {
        public sealed class Theme : Java.Lang.Object
        {
        }
    }
}

namespace Android.Support.V7.App
{
    public abstract class ActionBar : Java.Lang.Object
    {
        /// <summary>
        /// Show and Hide change nothing here; on Android they set the bar's visibility.
        /// </summary>
        public void Show()
        {
        }

        public void Hide()
        {
        }

        public virtual void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
        }
    }

    internal sealed class ToolbarActionBar : ActionBar
    {
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public AppCompatActivity()
        {
        }

        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Null until SetSupportActionBar gets a toolbar; on Android a theme with a window action
        /// bar gives one without any toolbar.
        /// </summary>
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) =>
            SupportActionBar = toolbar == null ? null : new ToolbarActionBar();

        public void SupportInvalidateOptionsMenu() => InvalidateOptionsMenu();
    }

    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context) : base(context)
        {
        }

        public AppCompatDialog(Context context, int theme) : base(context, theme)
        {
        }
    }

    public class AlertDialog : AppCompatDialog
    {
        internal AlertDialog(Context context) : base(context)
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private string _message;
            private string _positiveText;
            private EventHandler<DialogClickEventArgs> _positive;

            public Builder(Context context)
            {
                _context = context;
            }

            /// <summary>
            /// The title is dropped and never shown in the created dialog, unlike Android's
            /// builder.
            /// </summary>
            public Builder SetTitle(string title) => this;

            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                (_positiveText, _positive) = (text, handler);
                return this;
            }

            /// <summary>
            /// The message shows as android.R.id.message; the positive button, android.R.id.button1,
            /// tells its handler and closes the dialog.
            /// </summary>
            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context);
                var layout = new LinearLayout(_context);
                layout.AddView(new TextView(_context) { Id = Android.Resource.Id.Message, Text = _message });
                if (_positive != null)
                {
                    var button = new Button(_context) { Id = Android.Resource.Id.Button1, Text = _positiveText };
                    button.Click += (sender, args) =>
                    {
                        _positive(dialog, new DialogClickEventArgs(-1));
                        dialog.Dismiss();
                    };
                    layout.AddView(button);
                }
                dialog.SetContentView(layout);
                return dialog;
            }
        }
    }
}

namespace Android.Support.Design.Widget
{
    using Android.Support.V7.App;

    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context)
        {
        }

        public AppBarLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context)
        {
        }

        public TextInputLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Hint { get; set; }
    }

    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context) : base(context)
        {
        }

        public TextInputEditText(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class BottomSheetDialog : AppCompatDialog
    {
        public BottomSheetDialog(Context context) : base(context)
        {
        }

        public BottomSheetDialog(Context context, int theme) : base(context, theme)
        {
        }
    }

    public class BottomSheetDialogFragment : Android.Support.V4.App.DialogFragment
    {
        public BottomSheetDialogFragment()
        {
        }

        protected BottomSheetDialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState) => new BottomSheetDialog(Context);
    }

    public class BottomSheetBehavior : Java.Lang.Object
    {
        public const int StateExpanded = 3;

        /// <summary>
        /// Each call makes a new behavior tied to no view, so its settings reach nothing; Android's
        /// From returns the behavior in the view's CoordinatorLayout parameters and throws when the
        /// view has none.
        /// </summary>
        public static BottomSheetBehavior From(View view) => new BottomSheetBehavior();

        public bool Hideable { get; set; }

        public bool SkipCollapsed { get; set; }

        public int State { get; set; } = 4;
    }

    /// <summary>
    /// A message bar on the content frame: its view holds the message in a TextView with the app's
    /// snackbar_text id, laid out by FrameLayout parameters as in a FrameLayout parent.
    /// </summary>
    public sealed class Snackbar : Java.Lang.Object
    {
        public const int LengthLong = 0;

        private Snackbar(View parent, string text)
        {
            var layout = new FrameLayout(parent.Context)
            {
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            };
            layout.AddView(new TextView(parent.Context) { Id = Android.Content.Res.ResourceTable.IdOf("id", "snackbar_text"), Text = text });
            View = layout;
        }

        public View View { get; }

        public static Snackbar Make(View view, string text, int duration)
        {
            if (view == null) throw new Java.Lang.IllegalArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            return new Snackbar(view, text);
        }

        /// <summary>
        /// This does nothing: the bar's view is never added to a parent, where Android shows it on
        /// the found parent and removes it after the duration.
        /// </summary>
        public void Show()
        {
        }
    }
}

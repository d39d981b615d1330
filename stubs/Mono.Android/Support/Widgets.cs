// Stands in for the Android Support libraries' views of Mono.Android's bindings (V4.View, V4.Widget,
// V7.Widget, V7.Preferences). A RecyclerView lays out all its adapter's items (creates and binds a
// holder for each) in a layout pass on the main thread after the adapter, layout manager or data
// change, and gives its items the layout params of its layout manager's kind; a popup menu keeps
// the items added to it and hands an item picked from it to its listener; a ViewPager instantiates
// the current page and its neighbours. A preference persists its value in the default shared
// preferences under its key. No touch arrives, so drag helpers and gesture detectors stay idle.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.View
{
    using View = Android.Views.View;

    public static class ViewCompat
    {
        /// <summary>
        /// Empty here, so nothing gets redrawn. On Android this schedules an invalidate of the view
        /// for the next animation frame.
        /// </summary>
        public static void PostInvalidateOnAnimation(View view)
        {
        }
    }

    public class GestureDetectorCompat : Java.Lang.Object
    {
        public GestureDetectorCompat(Context context, GestureDetector.IOnGestureListener listener)
        {
        }

        /// <summary>
        /// Always false here, and the listener is never called. On Android the event goes to the
        /// detector, and the call returns whether a gesture consumed it.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e) => false;
    }

    public abstract class PagerAdapter : Java.Lang.Object
    {
        internal event EventHandler Changed;

        public abstract int Count { get; }

        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) =>
            throw new Java.Lang.RuntimeException("Required method instantiateItem was not overridden");

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) =>
            throw new Java.Lang.RuntimeException("Required method destroyItem was not overridden");

        public void NotifyDataSetChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    public class ViewPager : ViewGroup
    {
        private readonly Dictionary<int, Java.Lang.Object> _pages = new Dictionary<int, Java.Lang.Object>();
        private PagerAdapter _adapter;
        private int _current;

        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null)
                {
                    _adapter.Changed -= OnAdapterChanged;
                    foreach (var page in _pages) _adapter.DestroyItem(this, page.Key, page.Value);
                    _pages.Clear();
                }
                _adapter = value;
                _current = 0;
                if (_adapter != null)
                {
                    _adapter.Changed += OnAdapterChanged;
                    Populate();
                }
            }
        }

        /// <summary>A new page is selected (and its listeners told) only when it differs.</summary>
        public int CurrentItem
        {
            get => _current;
            set
            {
                if (_adapter == null || _adapter.Count == 0) return;
                var item = Math.Max(0, Math.Min(value, _adapter.Count - 1));
                if (item == _current) return;
                _current = item;
                Populate();
                PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            }
        }

        /// <summary>
        /// Always false, so pages never change by swiping. Android's ViewPager handles drags and
        /// flings to move between pages.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e) => false;

        public override bool OnInterceptTouchEvent(MotionEvent ev) => false;

        private void OnAdapterChanged(object sender, EventArgs e)
        {
            // Every page is destroyed and instantiated again. Android instead asks the adapter's
            // GetItemPosition for each page, and its default keeps each page where it is.
            foreach (var page in _pages.ToList()) _adapter.DestroyItem(this, page.Key, page.Value);
            _pages.Clear();
            _current = Math.Max(0, Math.Min(_current, _adapter.Count - 1));
            Populate();
        }

        /// <summary>The current page and one on each side are kept; the others are destroyed.</summary>
        private void Populate()
        {
            // Only InstantiateItem and DestroyItem reach the adapter here. Android's ViewPager
            // also brackets them with StartUpdate and FinishUpdate and calls SetPrimaryItem for
            // the current page.
            foreach (var page in _pages.Where(p => Math.Abs(p.Key - _current) > 1).ToList())
            {
                _adapter.DestroyItem(this, page.Key, page.Value);
                _pages.Remove(page.Key);
            }
            for (var position = Math.Max(0, _current - 1); position <= Math.Min(_adapter.Count - 1, _current + 1); position++)
                if (!_pages.ContainsKey(position))
                    _pages[position] = _adapter.InstantiateItem(this, position);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }
}

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;

    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context)
        {
        }

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Empty, so the colour is ignored. On Android this sets the colour drawn over the content
        /// while a drawer is open.
        /// </summary>
        public void SetScrimColor(int color)
        {
        }
    }

    public class ViewDragHelper : Java.Lang.Object
    {
        public const int StateIdle = 0;
        public const int StateDragging = 1;
        public const int StateSettling = 2;

        private ViewDragHelper()
        {
        }

        /// <summary>
        /// The parent and callback are ignored, so no view is ever captured and no callback method
        /// runs. Android's helper tracks touches and calls back as a view is dragged and released.
        /// </summary>
        public static ViewDragHelper Create(ViewGroup forParent, Callback cb) => new ViewDragHelper();

        public static ViewDragHelper Create(ViewGroup forParent, float sensitivity, Callback cb) => new ViewDragHelper();

        public View CapturedView => null;

        public void ProcessTouchEvent(MotionEvent ev)
        {
        }

        public bool ContinueSettling(bool deferCallbacks) => false;

        /// <summary>
        /// Always false, so no settle animation ever starts. On Android this starts one and returns
        /// true while it has further to move.
        /// </summary>
        public bool SettleCapturedViewAt(int finalLeft, int finalTop) => false;

        public abstract class Callback : Java.Lang.Object
        {
            public abstract bool TryCaptureView(View child, int pointerId);

            public virtual int ClampViewPositionHorizontal(View child, int left, int dx) => 0;

            public virtual int ClampViewPositionVertical(View child, int top, int dy) => 0;

            public virtual void OnViewCaptured(View capturedChild, int activePointerId)
            {
            }

            public virtual void OnViewDragStateChanged(int state)
            {
            }

            public virtual void OnViewPositionChanged(View changedView, int left, int top, int dx, int dy)
            {
            }

            public virtual void OnViewReleased(View releasedChild, float xvel, float yvel)
            {
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    using View = Android.Views.View;

    public class AppCompatTextView : TextView
    {
        public AppCompatTextView(Context context) : base(context)
        {
        }

        public AppCompatTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class AppCompatButton : Button
    {
        public AppCompatButton(Context context) : base(context)
        {
        }

        public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class AppCompatCheckBox : CheckBox
    {
        public AppCompatCheckBox(Context context) : base(context)
        {
        }

        public AppCompatCheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AppCompatCheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected AppCompatCheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class AppCompatImageButton : ImageButton
    {
        public AppCompatImageButton(Context context) : base(context)
        {
        }

        public AppCompatImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AppCompatImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected AppCompatImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class AppCompatImageView : ImageView
    {
        public AppCompatImageView(Context context) : base(context)
        {
        }

        public AppCompatImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context)
        {
        }

        public CardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class LinearLayoutCompat : LinearLayout
    {
        public LinearLayoutCompat(Context context) : base(context)
        {
        }

        public LinearLayoutCompat(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context)
        {
        }

        public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected GridLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context)
        {
        }

        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// A fixed gray colour drawable that cannot be replaced. Android's SwitchCompat returns its
        /// themed track drawable, which can be set.
        /// </summary>
        public Drawable TrackDrawable { get; } = new ColorDrawable(Android.Graphics.Color.Gray);
    }

    public class PopupMenu : Java.Lang.Object
    {
        /// <summary>
        /// The anchor and gravity are ignored, and Show draws nothing. It only records the menu in
        /// Shown, a property Android's PopupMenu does not have.
        /// </summary>
        public PopupMenu(Context context, View anchor, int gravity)
        {
            Menu = new Android.Views.Menu(context) { ItemPicked = OnItemPicked };
        }

        /// <summary>The popup menu on screen: the last one shown, until an item is picked from it.</summary>
        public static PopupMenu Shown { get; private set; }

        public IMenu Menu { get; }

        /// <summary>Raised when an item is picked (Menu.PerformIdentifierAction, as a tap on it).</summary>
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void Show()
        {
            Shown = this;
        }

        /// <summary>A pick closes the menu and goes to the listener; without one it is not handled.</summary>
        private bool OnItemPicked(IMenuItem item)
        {
            if (Shown == this)
                Shown = null;
            if (MenuItemClick == null)
                return false;
            var args = new MenuItemClickEventArgs(true, item);
            MenuItemClick(this, args);
            return args.Handled;
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }

        /// <summary>
        /// Orientation and reverse layout are ignored. Android lays items out along the chosen
        /// axis, reversed if asked.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
        }

        /// <summary>All items are laid out, so all count as visible.</summary>
        public int FindFirstVisibleItemPosition() => Owner?.ChildCount > 0 ? 0 : RecyclerView.NoPosition;

        public int FindLastVisibleItemPosition() => Owner?.ChildCount > 0 ? Owner.ChildCount - 1 : RecyclerView.NoPosition;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        /// <summary>
        /// The span count is ignored. Android places items across that many spans.
        /// </summary>
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);

        public class LayoutParams : RecyclerView.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        public const int ScrollStateIdle = 0;

        private readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();
        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private Adapter _adapter;
        private LayoutManager _layoutManager;
        private bool _layoutPending;

        public RecyclerView(Context context) : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetAdapter(Adapter adapter)
        {
            if (_adapter != null) _adapter.Owner = null;
            _adapter = adapter;
            if (adapter != null) adapter.Owner = this;
            RequestLayoutPass();
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            _layoutManager = layout;
            if (layout != null) layout.Owner = this;
            RequestLayoutPass();
        }

        /// <summary>
        /// Listeners are stored but never called, since nothing scrolls. Android calls them on
        /// scrolls and on scroll-state changes.
        /// </summary>
        public void AddOnScrollListener(OnScrollListener listener) => _scrollListeners.Add(listener);

        public ViewHolder FindViewHolderForLayoutPosition(int position) =>
            _holders.FirstOrDefault(h => h.LayoutPosition == position);

        public int GetChildAdapterPosition(View child) =>
            _holders.FirstOrDefault(h => h.ItemView == child)?.LayoutPosition ?? NoPosition;

        /// <summary>An item's layout params are its layout manager's kind, as on Android.</summary>
        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) =>
            _layoutManager?.GenerateLayoutParams(width, height) ?? throw new Java.Lang.IllegalStateException("RecyclerView has no LayoutManager");

        internal void RequestLayoutPass()
        {
            if (_layoutPending) return;
            _layoutPending = true;
            Looper.MainLooper.Enqueue(LayoutPass);
        }

        /// <summary>
        /// Binds at once. Android's NotifyItemChanged only marks the item, and the rebind happens
        /// in the next layout pass.
        /// </summary>
        internal void Rebind(int position)
        {
            var holder = FindViewHolderForLayoutPosition(position);
            if (holder != null && _adapter != null && position < _adapter.ItemCount)
                _adapter.OnBindViewHolder(holder, position);
        }

        /// <summary>Every item gets a holder (created for its view type, then bound), in order.</summary>
        private void LayoutPass()
        {
            _layoutPending = false;
            RemoveAllViews();
            _holders.Clear();
            if (_adapter == null || _layoutManager == null) return;
            // Each pass creates a new holder for every item and recycles none. Android creates
            // holders only for items on screen and reuses them as it scrolls.
            for (var position = 0; position < _adapter.ItemCount; position++)
            {
                var holder = _adapter.OnCreateViewHolder(this, _adapter.GetItemViewType(position));
                holder.LayoutPosition = position;
                _adapter.OnBindViewHolder(holder, position);
                _holders.Add(holder);
                AddView(holder.ItemView);
            }
            Layout(Left, Top, Left + Width, Top + Height);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView Owner { get; set; }

            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position) => 0;

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public void NotifyDataSetChanged() => Owner?.RequestLayoutPass();

            public void NotifyItemChanged(int position) => Owner?.Rebind(position);
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null");
            }

            public View ItemView { get; }

            internal int LayoutPosition { get; set; } = NoPosition;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView Owner { get; set; }

            internal virtual ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
            }

            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
            }
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }
}

namespace Android.Support.V7.Preferences
{
    using View = Android.Views.View;

    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context);
    }

    public class PreferenceViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        public PreferenceViewHolder(View itemView) : base(itemView)
        {
        }

        public View FindViewById(int id) => ItemView.FindViewById(id);
    }

    public class Preference : Java.Lang.Object
    {
        public Preference(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// The attrs are ignored, so a key, summary or widget layout given in XML stays unset.
        /// Android's Preference reads them from the attrs.
        /// </summary>
        public Preference(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public Preference(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public Preference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
        {
        }

        protected Preference(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context Context { get; }

        public string Key { get; set; }

        public string Summary { get; set; }

        public int WidgetLayoutResource { get; set; }

        public IOnPreferenceChangeListener OnPreferenceChangeListener { get; set; }

        /// <summary>Raised when the user sets a new value; there is no settings screen here.</summary>
        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

        private ISharedPreferences Store => Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Context);

        private bool ShouldPersist => !string.IsNullOrEmpty(Key);

        protected bool GetPersistedBoolean(bool defaultReturnValue) => ShouldPersist ? Store.GetBoolean(Key, defaultReturnValue) : defaultReturnValue;

        protected int GetPersistedInt(int defaultReturnValue) => ShouldPersist ? Store.GetInt(Key, defaultReturnValue) : defaultReturnValue;

        protected bool PersistBoolean(bool value) => ShouldPersist && Store.Edit().PutBoolean(Key, value).Commit();

        protected bool PersistInt(int value) => ShouldPersist && Store.Edit().PutInt(Key, value).Commit();

        public virtual void OnBindViewHolder(PreferenceViewHolder holder)
        {
        }

        protected virtual void OnClick()
        {
        }

        protected virtual Java.Lang.Object OnGetDefaultValue(TypedArray a, int index) => null;

        protected virtual void OnSetInitialValue(bool restorePersistedValue, Java.Lang.Object defaultValue)
        {
        }

        public interface IOnPreferenceChangeListener : IJavaObject
        {
            bool OnPreferenceChange(Preference preference, Java.Lang.Object newValue);
        }

        public class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue)
            {
                // The preference and new value are dropped. Xamarin's Android bindings expose them
                // as Preference and NewValue.
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }

    public abstract class DialogPreference : Preference
    {
        protected DialogPreference(Context context) : base(context)
        {
        }

        protected DialogPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected DialogPreference(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected DialogPreference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected DialogPreference(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int DialogLayoutResource { get; set; }
    }
}

// Stands in for Android.Views.View and ViewGroup of Mono.Android. A view keeps what is set on it
// (id, tag, visibility, padding, layout parameters, children) so the code reads back what it put
// there; FindViewById searches the tree as Android does. Nothing is drawn or measured on its own:
// sizes are what Measure and Layout were given.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    public interface IViewParent : IJavaObject
    {
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private IOnTouchListener _touchListener;
        private IOnClickListener _clickListener;
        private ViewTreeObserver _viewTreeObserver;
        private int _left, _top, _right, _bottom;
        private bool _enabled = true;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        /// <summary>Raises Click as a tap on the view would; false when nothing listens.</summary>
        public virtual bool PerformClick()
        {
            var click = Click;
            click?.Invoke(this, EventArgs.Empty);
            _clickListener?.OnClick(this);
            return click != null || _clickListener != null;
        }

        /// <summary>As on Android, the one click listener replaces the one Click's handlers ran through.</summary>
        public void SetOnClickListener(IOnClickListener l)
        {
            Click = null;
            _clickListener = l;
        }

        /// <summary>Raises LongClick as a long press on the view would; false when nothing handles it.</summary>
        public virtual bool PerformLongClick()
        {
            var longClick = LongClick;
            if (longClick == null)
                return false;
            var args = new LongClickEventArgs(true);
            longClick(this, args);
            return args.Handled;
        }

        public Context Context { get; }

        public Resources Resources => Context?.Resources ?? Resources.App;

        public virtual int Id { get; set; } = NoId;

        public Java.Lang.Object Tag { get; set; }

        private ViewStates _visibility;

        public ViewStates Visibility
        {
            get => _visibility;
            set
            {
                // Only this view hears the change; Android's ViewGroup also passes it to each
                // child, so here a child is not told when an ancestor is hidden.
                if (_visibility == value) return;
                _visibility = value;
                OnVisibilityChanged(this, value);
            }
        }

        protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
        }

        public float Alpha { get; set; } = 1;

        public float ScaleX { get; set; } = 1;

        public float ScaleY { get; set; } = 1;

        public float TranslationY { get; set; }

        private float TranslationX { get; set; }

        public int ScrollX { get; set; }

        public bool Clickable { get; set; }

        public virtual bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public StatusBarVisibility SystemUiVisibility { get; set; }

        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }

        public IViewParent Parent { get; internal set; }

        public Drawable Background { get; private set; }

        public int PaddingLeft { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public int Left => _left;
        public int Top => _top;
        public int Width => _right - _left;
        public int Height => _bottom - _top;

        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        /// <summary>Visible, with every parent up to the window visible too.</summary>
        public bool IsShown
        {
            get
            {
                // A view with no parent passes here once it and its ancestors are visible, whereas
                // Android's isShown gives false for a view not attached to a window.
                for (var view = this; view != null; view = view.Parent as View)
                    if (view.Visibility != ViewStates.Visible) return false;
                return true;
            }
        }

        public ViewTreeObserver ViewTreeObserver => _viewTreeObserver ?? (_viewTreeObserver = new ViewTreeObserver());

        public float GetX() => _left + TranslationX;

        public float GetY() => _top + TranslationY;

        public void SetX(float x) => TranslationX = x - _left;

        public void SetY(float y) => TranslationY = y - _top;


        public View FindViewById(int id) => FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => FindViewTraversal(id) as T;

        internal virtual View FindViewTraversal(int id) => id != NoId && Id == id ? this : null;

        /// <summary>
        /// The top padding is dropped and no PaddingTop is kept, where Android stores all four
        /// sides.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetMinimumWidth(int minWidth)
        {
        }

        public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        [Obsolete("deprecated")]
        public void SetBackgroundDrawable(Drawable background) => Background = background;

        public void SetBackground(Drawable background) => Background = background;

        /// <summary>
        /// The id is ignored and a transparent colour drawable is set, even for 0; Android loads
        /// the resource's drawable, and 0 removes the background.
        /// </summary>
        public void SetBackgroundResource(int resid) => Background = new ColorDrawable(Color.Transparent);

        public void SetOnTouchListener(IOnTouchListener l) => _touchListener = l;

        /// <summary>Where the view is on the screen: its parents' positions added up.</summary>
        public void GetLocationOnScreen(int[] location)
        {
            float x = 0, y = 0;
            // Every view's own ScrollX is subtracted, this one's too, and vertical scroll, scale
            // and window offset are left out; Android subtracts only the ancestors' scroll, on
            // both axes.
            for (var view = this; view != null; view = view.Parent as View)
            {
                x += view.GetX() - view.ScrollX;
                y += view.GetY();
            }
            location[0] = (int)x;
            location[1] = (int)y;
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // No OnMeasure runs: the spec's size is taken, or 0 if the mode is unspecified;
            // Android's measure calls onMeasure, whose default gives the suggested minimum there.
            MeasuredWidth = MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Unspecified ? 0 : MeasureSpec.GetSize(widthMeasureSpec);
            MeasuredHeight = MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Unspecified ? 0 : MeasureSpec.GetSize(heightMeasureSpec);
        }

        /// <summary>Sets the frame; a new size reaches OnSizeChanged, then OnLayout and the listeners.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            int oldL = _left, oldT = _top, oldR = _right, oldB = _bottom;
            var changed = l != oldL || t != oldT || r != oldR || b != oldB;
            _left = l;
            _top = t;
            _right = r;
            _bottom = b;
            if (r - l != oldR - oldL || b - t != oldB - oldT)
                OnSizeChanged(r - l, b - t, oldR - oldL, oldB - oldT);
            // OnLayout and the LayoutChange listeners run on every call, even with an unchanged
            // frame; Android runs them only when the frame changed or a layout was requested.
            OnLayout(changed, l, t, r, b);
            LayoutChange?.Invoke(this, new LayoutChangeEventArgs());
        }

        public void Invalidate()
        {
        }

        public void RequestLayout()
        {
        }

        public void RefreshDrawableState() => OnCreateDrawableState(0);

        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        /// <summary>The animation runs its course off screen: at its end it is applied once, fully.</summary>
        public void StartAnimation(Animations.Animation animation) => animation.RunFor(this);

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // A disabled view returns false at once here; Android skips only the touch listener
            // and still passes the event to onTouchEvent.
            if (!Enabled) return false;
            if (_touchListener != null && _touchListener.OnTouch(this, e)) return true;
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled) return true;
            }
            return OnTouchEvent(e);
        }

        /// <summary>
        /// Always false, and no click follows a touch; Android's default consumes the events of a
        /// clickable view and performs the click when the touch is released.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public virtual void ComputeScroll()
        {
        }

        public virtual IParcelable OnSaveInstanceState() => BaseSavedState.EmptyState;

        public virtual void OnRestoreInstanceState(IParcelable state)
        {
        }

        protected internal virtual void OnFinishInflate()
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        protected virtual int[] OnCreateDrawableState(int extraSpace) => new int[extraSpace];

        protected static int[] MergeDrawableStates(int[] baseState, int[] additionalState)
        {
            var i = baseState.Length - 1;
            while (i >= 0 && baseState[i] == 0) i--;
            Array.Copy(additionalState, 0, baseState, i + 1, additionalState.Length);
            return baseState;
        }

        public static class MeasureSpec
        {
            private const int ModeMask = unchecked((int)0xC0000000);

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);

            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;

            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);
        }

        public class BaseSavedState : AbsSavedState
        {
            internal static readonly BaseSavedState EmptyState = new BaseSavedState((IParcelable)null);

            public BaseSavedState(IParcelable superState) : base(superState)
            {
            }

            public BaseSavedState(Parcel source) : base((IParcelable)null)
            {
            }

            protected BaseSavedState(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }
        }

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class TouchEventArgs : EventArgs
        {
            internal TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            internal LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            internal LayoutChangeEventArgs()
            {
            }
        }
    }

    public abstract class AbsSavedState : Java.Lang.Object, IParcelable
    {
        protected AbsSavedState(IParcelable superState)
        {
            SuperState = superState;
        }

        protected AbsSavedState(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public IParcelable SuperState { get; }

        /// <summary>The host never parcels anything, so nothing calls this but a subclass.</summary>
        public virtual void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
        {
        }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ChildCount => _children.Count;

        public bool ChildrenDrawingOrderEnabled { get; set; }

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public int IndexOfChild(View child) => _children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());

        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int width, int height) => AddView(child, -1, GenerateLayoutParams(width, height));

        /// <summary>As on Android, a view that already has a parent can't be added again.</summary>
        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child == null) throw new Java.Lang.IllegalArgumentException("Cannot add a null child view to a ViewGroup");
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = @params;
            child.Parent = this;
            // An index past the end appends here; Android throws IndexOutOfBoundsException for it,
            // and only a negative index means the end.
            if (index < 0 || index > _children.Count) _children.Add(child);
            else _children.Insert(index, child);
        }

        public virtual void RemoveView(View view)
        {
            if (_children.Remove(view)) view.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in _children) child.Parent = null;
            _children.Clear();
        }

        public void RemoveAllViewsInLayout() => RemoveAllViews();

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        protected virtual int GetChildDrawingOrder(int childCount, int i) => i;

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        /// <summary>The parameters a child of this group gets from layout_width and layout_height.</summary>
        internal virtual LayoutParams GenerateLayoutParams(int width, int height) => new MarginLayoutParams(width, height);

        internal override View FindViewTraversal(int id)
        {
            if (id != NoId && Id == id) return this;
            foreach (var child in _children.ToArray())
            {
                var found = child.FindViewTraversal(id);
                if (found != null) return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
            }
        }
    }

    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        /// <summary>Raised when something scrolls on screen; nothing scrolls here.</summary>
        public event EventHandler ScrollChanged;
    }
}

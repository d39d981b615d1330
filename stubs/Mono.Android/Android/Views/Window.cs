// Stands in for Android.Views' window classes of Mono.Android: an activity's window with its decor
// view and content frame, its navigation bar colour (kept), the window manager and the display.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400,
        ForceNotFullscreen = 0x800
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LightNavigationBar = 0x10
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 0x01,
        Left = 0x03,
        Right = 0x05,
        CenterVertical = 0x10,
        Center = 0x11,
        Top = 0x30,
        Bottom = 0x50,
        Start = 0x800003,
        End = 0x800005
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        private readonly Context _base;

        public ContextThemeWrapper()
        {
        }

        /// <summary>
        /// The theme id is ignored, and the base context stays in this class rather than being
        /// passed to ContextWrapper as Android's constructor does.
        /// </summary>
        public ContextThemeWrapper(Context @base, int themeResId)
        {
            _base = @base;
        }

        protected ContextThemeWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The context it wraps, for the code that looks for the activity behind it.</summary>
        internal Context BaseContext => _base;
    }

    public class Window : Java.Lang.Object
    {
        private readonly FrameLayout _decor;

        internal Window(Context context)
        {
            _decor = new FrameLayout(context);
            Content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
            _decor.AddView(Content, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        public View DecorView => _decor;

        internal FrameLayout Content { get; }

        public int NavigationBarColor { get; private set; } = Color.Black;

        /// <summary>
        /// Ignored, as is ClearFlags; Android sets them on the window's attributes, so KeepScreenOn
        /// and Fullscreen have no effect here.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags)
        {
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
        }

        public void SetNavigationBarColor(Color color) => NavigationBarColor = color;

        public void SetBackgroundDrawable(Drawable drawable)
        {
        }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        internal Display()
        {
        }

        public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.SetTo(DisplayMetrics.Screen());
    }

    public class Surface : Java.Lang.Object
    {
        internal Surface()
        {
        }
    }

    public interface ISurfaceHolder : Android.Runtime.IJavaObject
    {
        Surface Surface { get; }
        void AddCallback(ISurfaceHolderCallback callback);
        void RemoveCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback : Android.Runtime.IJavaObject
    {
        void SurfaceChanged(ISurfaceHolder holder, [Android.Runtime.GeneratedEnum] Format format, int width, int height);
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    /// <summary>
    /// A surface is made when the view is shown and dropped when it is hidden, each in a later turn
    /// of the main loop, as the window does on Android; nothing is drawn on it.
    /// </summary>
    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context)
        {
        }

        public SurfaceView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ISurfaceHolder Holder { get; } = new SurfaceHolder();

        protected override void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
            var holder = (SurfaceHolder)Holder;
            // Only a change of Visibility gets here, so a view visible from the start never gets
            // SurfaceCreated, which Android sends once the view is attached to a window;
            // SurfaceChanged is never sent.
            new Handler(Looper.MainLooper).Post(() => holder.Show(Visibility == ViewStates.Visible));
        }

        private sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            private readonly List<ISurfaceHolderCallback> _callbacks = new List<ISurfaceHolderCallback>();
            private bool _created;

            public Surface Surface { get; } = new Surface();

            public void AddCallback(ISurfaceHolderCallback callback)
            {
                _callbacks.Add(callback);
            }

            public void RemoveCallback(ISurfaceHolderCallback callback)
            {
                _callbacks.Remove(callback);
            }

            internal void Show(bool shown)
            {
                if (_created == shown) return;
                _created = shown;
                foreach (var callback in _callbacks.ToArray())
                {
                    if (shown) callback.SurfaceCreated(this);
                    else callback.SurfaceDestroyed(this);
                }
            }
        }
    }
}

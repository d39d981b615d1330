// Stands in for Android.Widget of Mono.Android (and the text and input-method enums it uses). The
// widgets keep what the code reads back (text, text colour, checked state, image); a compound button
// tells its listeners when its checked state changes. Nothing is drawn, and a toast shown is seen by
// no one.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public enum LayoutRules
    {
        Below = 3,
        AlignParentTop = 10,
        CenterInParent = 13
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height)
            {
                Gravity = gravity;
            }

            /// <summary>
            /// Starts at 0 here; Android's FrameLayout.LayoutParams starts at UNSPECIFIED_GRAVITY,
            /// -1, which its layout treats as top start.
            /// </summary>
            public GravityFlags Gravity { get; set; }
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }

        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Orientation Orientation { get; set; }

        /// <summary>
        /// With no GenerateDefaultLayoutParams override, AddView without parameters gives plain
        /// ViewGroup.LayoutParams wrapping both ways; Android's LinearLayout gives
        /// LinearLayout.LayoutParams, with a match_parent width when vertical.
        /// </summary>
        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            /// <summary>
            /// The weight is dropped and no Weight is kept, unlike Android, which stores it for
            /// dividing spare space.
            /// </summary>
            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
            }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            /// <summary>
            /// Rules are dropped, in both overloads; Android records them for RelativeLayout to
            /// place the child by.
            /// </summary>
            public void AddRule(LayoutRules verb)
            {
            }

            public void AddRule(LayoutRules verb, int subject)
            {
            }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context)
        {
        }
    }

    public class TextView : View
    {
        private string _text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Text
        {
            get => _text;
            set => _text = value ?? string.Empty;
        }

        public GravityFlags Gravity { get; set; }

        public TextUtils.TruncateAt Ellipsize { get; set; }

        public ImeAction ImeOptions { get; set; }

        public int CurrentTextColor { get; private set; } = Color.Black;

        public void SetText(string text, BufferType type) => Text = text;

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public void SetMaxLines(int maxLines)
        {
        }

        public void SetIncludeFontPadding(bool includePad)
        {
        }

        public void SetImeActionLabel(string label, ImeAction actionId)
        {
        }

        public void SetRawInputType(InputTypes type)
        {
        }

        public void SetShadowLayer(float radius, float dx, float dy, Color color)
        {
        }

        public sealed class BufferType : Java.Lang.Object
        {
            public static readonly BufferType Normal = new BufferType();

            private BufferType()
            {
            }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public abstract class CompoundButton : Button
    {
        private bool _checked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>A change of state, and only a change, reaches the CheckedChange listeners.</summary>
        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                RefreshDrawableState();
                // A listener that sets Checked again gets a nested CheckedChange here; Android
                // changes the state but does not notify listeners again while it is already
                // notifying them.
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public ColorStateList ButtonTintList { get; set; }

        public virtual void Toggle() => Checked = !Checked;

        public void SetButtonDrawable(Drawable drawable)
        {
        }

        public void SetButtonDrawable(int resId)
        {
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Drawable Drawable { get; private set; }

        public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(Resources, bm);

        /// <summary>The resource's image when it has one, else an empty drawable standing for it.</summary>
        public void SetImageResource(int resId)
        {
            var bitmap = resId == 0 ? null : BitmapFactory.DecodeResource(Resources, resId);
            Drawable = bitmap != null ? new BitmapDrawable(Resources, bitmap) : resId == 0 ? null : new ColorDrawable(Color.Transparent);
        }

        /// <summary>
        /// Ignored, as are adjust-view-bounds, maximum sizes and colour filters; Android keeps them
        /// for measuring and drawing.
        /// </summary>
        public void SetScaleType(ScaleType scaleType)
        {
        }

        public void SetAdjustViewBounds(bool adjustViewBounds)
        {
        }

        public void SetMaxWidth(int maxWidth)
        {
        }

        public void SetMaxHeight(int maxHeight)
        {
        }

        public void SetColorFilter(Color color)
        {
        }

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
        }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType Center = new ScaleType();
            public static readonly ScaleType FitCenter = new ScaleType();
            public static readonly ScaleType FitXy = new ScaleType();

            private ScaleType()
            {
            }
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// A fixed gray colour drawable, where Android gives the one from the theme's style.
        /// </summary>
        public Drawable IndeterminateDrawable { get; } = new ColorDrawable(Color.Gray);
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
        }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context)
        {
        }
    }

    public class Toast : Java.Lang.Object
    {
        public Toast(Context context)
        {
        }

        public ToastLength Duration { get; set; }

        public View View { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            var view = new TextView(context) { Text = text };
            return new Toast(context) { Duration = duration, View = view };
        }

        public void Show()
        {
        }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        /// <summary>Raised by NotifyDataSetChanged for the list showing the adapter.</summary>
        internal event EventHandler DataSetChanged;

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        TextFlagNoSuggestions = 0x80000
    }

    [Flags]
    public enum SpanTypes
    {
        ExclusiveExclusive = 33
    }

    public static class TextUtils
    {
        public sealed class TruncateAt : Java.Lang.Object
        {
            public static readonly TruncateAt End = new TruncateAt();

            private TruncateAt()
            {
            }
        }
    }

    /// <summary>Text with spans; nothing shows the styles here, so only the text is kept.</summary>
    public class SpannableStringBuilder : Java.Lang.Object, Java.Lang.ICharSequence
    {
        private readonly System.Text.StringBuilder _text = new System.Text.StringBuilder();

        public SpannableStringBuilder Append(string text)
        {
            _text.Append(text);
            return this;
        }

        public SpannableStringBuilder Append(string text, Java.Lang.Object what, SpanTypes flags) => Append(text);

        public override string ToString() => _text.ToString();
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ImeAction
    {
        Unspecified = 0
    }
}

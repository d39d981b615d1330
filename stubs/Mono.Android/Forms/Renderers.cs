// Stands in for Xamarin.Forms.Platform.Android's renderers (4.x with the Support libraries) that
// 002's renderers derive from, and the extension methods they call. A renderer is an Android view
// handed its Forms element: SetElement raises OnElementChanged, and the element's property changes
// reach OnElementPropertyChanged; a view renderer makes its native control as Forms does. Nothing is
// drawn or measured.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Xamarin.Forms.Internals;
using AColor = Android.Graphics.Color;
using ACheckBox = Android.Widget.CheckBox;
using AEditText = Android.Widget.EditText;
using AListView = Android.Widget.ListView;
using ATextView = Android.Widget.TextView;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using CardView = Android.Support.V7.Widget.CardView;
using SwitchCompat = Android.Support.V7.Widget.SwitchCompat;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>Subscribes a renderer to its element's property changes, and undoes it.</summary>
    internal sealed class ElementTracker<TElement> where TElement : VisualElement
    {
        private readonly Action<ElementChangedEventArgs<TElement>> _changed;
        private readonly PropertyChangedEventHandler _propertyChanged;

        public ElementTracker(Action<ElementChangedEventArgs<TElement>> changed, PropertyChangedEventHandler propertyChanged)
        {
            _changed = changed;
            _propertyChanged = propertyChanged;
        }

        public TElement Element { get; private set; }

        public void Set(TElement element)
        {
            var old = Element;
            if (ReferenceEquals(old, element)) return;
            if (old != null) old.PropertyChanged -= _propertyChanged;
            Element = element;
            if (element != null) element.PropertyChanged += _propertyChanged;
            _changed(new ElementChangedEventArgs<TElement>(old, element));
        }

        public void Release()
        {
            if (Element != null) Element.PropertyChanged -= _propertyChanged;
        }
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        private readonly ElementTracker<TElement> _tracker;

        protected VisualElementRenderer(Context context) : base(context)
        {
            _tracker = new ElementTracker<TElement>(e => OnElementChanged(e), (s, e) => OnElementPropertyChanged(s, e));
        }

        public TElement Element => _tracker.Element;

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element) => _tracker.Set(element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This override is empty, so the native control and any child views are never positioned.
        /// In Forms, the renderer lays out its children here.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _tracker.Release();
            base.Dispose(disposing);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
#pragma warning disable CS0618
        protected ViewRenderer() : base(Forms.Context)
#pragma warning restore CS0618
        {
        }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl() => default(TNativeView);

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            if (control != null) AddView(control);
        }

        /// <summary>Forms makes the control when the first element arrives.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (e.NewElement != null && Control == null)
            {
                var control = CreateNativeControl();
                if (control != null) SetNativeControl(control);
            }
            base.OnElementChanged(e);
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context)
        {
        }
    }

    public class LabelRenderer : ViewRenderer<Label, ATextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        protected override ATextView CreateNativeControl() => new ATextView(Context);
    }

    public class FormsEditText : AEditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public abstract class EntryRendererBase<TControl> : ViewRenderer<Entry, TControl> where TControl : AView
    {
        protected EntryRendererBase(Context context) : base(context)
        {
        }
    }

    public class EntryRenderer : EntryRendererBase<FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public abstract class DatePickerRendererBase<TControl> : ViewRenderer<DatePicker, TControl> where TControl : AEditText
    {
        protected DatePickerRendererBase(Context context) : base(context)
        {
        }
    }

    public class DatePickerRenderer : DatePickerRendererBase<AEditText>
    {
        public DatePickerRenderer(Context context) : base(context)
        {
        }

        protected override AEditText CreateNativeControl() => new AEditText(Context);
    }

    public abstract class TimePickerRendererBase<TControl> : ViewRenderer<TimePicker, TControl> where TControl : AEditText
    {
        protected TimePickerRendererBase(Context context) : base(context)
        {
        }
    }

    public class TimePickerRenderer : TimePickerRendererBase<AEditText>
    {
        public TimePickerRenderer(Context context) : base(context)
        {
        }

        protected override AEditText CreateNativeControl() => new AEditText(Context);
    }

    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        public ListViewRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use ListViewRenderer(Context) instead.")]
#pragma warning disable CS0618
        public ListViewRenderer() : base(Forms.Context)
#pragma warning restore CS0618
        {
        }

        protected override AListView CreateNativeControl() => new AListView(Context);
    }

    /// <summary>The image button is itself the Android view, as in Forms.</summary>
    public class ImageButtonRenderer : global::Android.Support.V7.Widget.AppCompatImageButton, IVisualElementRenderer
    {
        private readonly ElementTracker<ImageButton> _tracker;

        public ImageButtonRenderer(Context context) : base(context)
        {
            _tracker = new ElementTracker<ImageButton>(e => OnElementChanged(e), (s, e) => OnElementPropertyChanged(s, e));
        }

        public ImageButton Element => _tracker.Element;

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element) => _tracker.Set((ImageButton)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<ImageButton> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _tracker.Release();
            base.Dispose(disposing);
        }
    }

    public static class Platform
    {
        /// <summary>The renderer made for a shown element, or null.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => RendererTree.Get(bindable);
    }

    /// <summary>Where the platform keeps each shown element's renderer.</summary>
    internal static class RendererTree
    {
        private static readonly ConditionalWeakTable<Element, IVisualElementRenderer> Renderers = new ConditionalWeakTable<Element, IVisualElementRenderer>();
        private static Context _context;
        private static Page _root;

        /// <summary>Makes the renderers of the page's elements, and of elements added under it later.</summary>
        public static void Show(Context context, Page page)
        {
            if (ReferenceEquals(page, _root)) return;
            if (_root != null)
            {
                _root.DescendantAdded -= OnDescendantAdded;
                _root.DescendantRemoved -= OnDescendantRemoved;
                Dispose(_root);
            }
            _context = context;
            _root = page;
            if (page == null) return;
            page.DescendantAdded += OnDescendantAdded;
            page.DescendantRemoved += OnDescendantRemoved;
            Create(page);
        }

        public static void Clear() => Show(_context, null);

        public static IVisualElementRenderer Get(Element element) =>
            element != null && Renderers.TryGetValue(element, out var renderer) ? renderer : null;

        private static void OnDescendantAdded(object sender, ElementEventArgs e) => Create(e.Element);

        private static void OnDescendantRemoved(object sender, ElementEventArgs e) => Dispose(e.Element);

        private static void Create(Element element)
        {
            if (element is VisualElement visual && !Renderers.TryGetValue(element, out _))
            {
                var type = Registrar.Registered.GetHandlerTypeForObject(element);
                if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
                {
                    var withContext = type.GetConstructor(new[] { typeof(Context) });
                    var renderer = (IVisualElementRenderer)(withContext != null ? withContext.Invoke(new object[] { _context }) : Activator.CreateInstance(type));
                    Renderers.Add(element, renderer);
                    renderer.SetElement(visual);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Create(child);
        }

        private static void Dispose(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Dispose(child);
            if (Renderers.TryGetValue(element, out var renderer))
            {
                Renderers.Remove(element);
                renderer.Dispose();
            }
        }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) => self.IsDefault
            ? new AColor(0)
            : new AColor((int)(255 * self.R), (int)(255 * self.G), (int)(255 * self.B), (int)(255 * self.A));
    }

    public static class ContextExtensions
    {
        /// <summary>Device-independent units to pixels at the screen's density.</summary>
        public static float ToPixels(this Context self, double dp) => (float)Math.Round(dp * self.Resources.DisplayMetrics.Density);

        public static global::Android.Support.V4.App.FragmentManager GetFragmentManager(this Context context)
        {
            for (var c = context; c != null; c = (c as global::Android.Views.ContextThemeWrapper)?.BaseContext)
                if (c is global::Android.Support.V4.App.FragmentActivity activity)
                    return activity.SupportFragmentManager;
            throw new InvalidOperationException("Context is not a FragmentActivity");
        }
    }

    public static class ViewExtensions
    {
        public static void SetBackground(this AView view, Drawable drawable) => view.SetBackground(drawable);
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>In Forms 4.x with the Support libraries the frame renderer is the CardView itself.</summary>
    public class FrameRenderer : CardView, IVisualElementRenderer
    {
        private readonly ElementTracker<Frame> _tracker;

        public FrameRenderer(Context context) : base(context)
        {
            _tracker = new ElementTracker<Frame>(e => OnElementChanged(e), (s, e) => OnElementPropertyChanged(s, e));
        }

        protected CardView Control => this;

        protected Frame Element => _tracker.Element;

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element) => _tracker.Set((Frame)element);

        /// <summary>
        /// This does nothing when the element changes. In Forms, the AppCompat frame renderer uses
        /// this call to apply the frame's background colour, corner radius and shadow to the card.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _tracker.Release();
            base.Dispose(disposing);
        }
    }

    /// <summary>The switch's checked state follows IsToggled, and a change of it sets IsToggled.</summary>
    public class SwitchRenderer : ViewRenderer<Switch, SwitchCompat>
    {
        public SwitchRenderer(Context context) : base(context)
        {
        }

        protected override SwitchCompat CreateNativeControl() => new SwitchCompat(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            var created = Control == null && e.NewElement != null;
            base.OnElementChanged(e);
            if (created)
                Control.CheckedChange += OnCheckedChange;
            if (e.NewElement != null)
                Control.Checked = e.NewElement.IsToggled;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Switch.IsToggledProperty.PropertyName)
                Control.Checked = Element.IsToggled;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
                Control.CheckedChange -= OnCheckedChange;
            base.Dispose(disposing);
        }

        private void OnCheckedChange(object sender, global::Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            if (Element != null) Element.IsToggled = e.IsChecked;
        }
    }
}

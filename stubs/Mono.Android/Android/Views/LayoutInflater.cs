// Stands in for Android.Views.LayoutInflater of Mono.Android: builds views from the app's layout XML
// (res/layout/name.xml). Kept small: an element names its view class (a bare name is an
// android.widget or android.view class, a dotted one a full class name, compared without case as
// Java packages are lower-case .NET namespaces), android:id gives its Id, layout_width and
// layout_height its layout parameters; the view is made with its (Context, IAttributeSet)
// constructor and hears OnFinishInflate once its children are in.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly ConcurrentDictionary<string, Type> ViewTypes = new ConcurrentDictionary<string, Type>();

        internal LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>Attached to root, root is returned; else the layout's top view, with root's kind of layout parameters.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var xml = ResourceTable.Xml(resource);
            var view = Create(xml);
            AddChildren(view, xml);
            var @params = LayoutParamsFor(root, xml);
            if (root != null && attachToRoot)
            {
                root.AddView(view, @params ?? view.LayoutParameters);
                return root;
            }
            if (@params != null)
                view.LayoutParameters = @params;
            return view;
        }

        private void AddChildren(View parent, XElement xml)
        {
            // Each child element is taken as a view class here, so include, merge, requestFocus
            // and fragment fail as unknown classes; Android's inflater handles these tags itself.
            foreach (var childXml in xml.Elements())
            {
                if (!(parent is ViewGroup group))
                    throw new InflateException(xml.Name.LocalName + " is no ViewGroup and can't hold " + childXml.Name.LocalName);
                var child = Create(childXml);
                AddChildren(child, childXml);
                group.AddView(child, LayoutParamsFor(group, childXml) ?? group.GenerateLayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));
            }
            parent.OnFinishInflate();
        }

        private View Create(XElement xml)
        {
            var type = ViewType(xml.Name.LocalName);
            var attrs = new XmlAttributeSet(xml);
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            View view;
            try
            {
                // A view without a (Context, IAttributeSet) constructor is made with its (Context)
                // constructor in this stub; Android's inflater throws an InflateException for such
                // a class.
                view = ctor != null
                    ? (View)ctor.Invoke(new object[] { Context, attrs })
                    : (View)Activator.CreateInstance(type, Context);
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException("Error inflating class " + xml.Name.LocalName + ": " + e.InnerException?.Message);
            }
            var id = attrs.GetAttributeValue(ResourceTable.AndroidNs.NamespaceName, "id");
            if (id != null)
            {
                var resourceId = ResourceTable.IdOf("id", id.Substring(id.IndexOf('/') + 1));
                view.Id = resourceId == 0 ? View.NoId : resourceId;
            }
            return view;
        }

        private static ViewGroup.LayoutParams LayoutParamsFor(ViewGroup parent, XElement xml)
        {
            if (parent == null) return null;
            var a = ResourceTable.AndroidNs;
            var width = (string)xml.Attribute(a + "layout_width");
            var height = (string)xml.Attribute(a + "layout_height");
            // Only layout_width and layout_height are read in this stub; Android builds the
            // parameters from the whole attribute set, so margins, weight and gravity are lost
            // here.
            return parent.GenerateLayoutParams(Dimensions.ToLayoutSize(width), Dimensions.ToLayoutSize(height));
        }

        private static Type ViewType(string name) => ViewTypes.GetOrAdd(name, n =>
        {
            // Only android.widget and android.view are tried for a bare name here; Android's
            // inflater also looks in android.webkit and android.app.
            var candidates = n.Contains('.')
                ? new[] { n }
                : new[] { "Android.Widget." + n, "Android.Views." + n };
            foreach (var candidate in candidates)
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var type = assembly.GetType(candidate, false, true);
                    if (type != null && typeof(View).IsAssignableFrom(type))
                        return type;
                }
            throw new InflateException("Binary XML file: Error inflating class " + n + " (no such view class)");
        });

        private sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
        {
            private readonly XAttribute[] _attributes;

            public XmlAttributeSet(XElement element)
            {
                _attributes = element.Attributes().Where(x => !x.IsNamespaceDeclaration).ToArray();
            }

            public string GetAttributeValue(string namespaceUri, string name) =>
                _attributes.FirstOrDefault(x => x.Name.LocalName == name && x.Name.NamespaceName == (namespaceUri ?? string.Empty))?.Value;
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message)
        {
        }
    }

    /// <summary>Dimension values as layouts and value files write them.</summary>
    internal static class Dimensions
    {
        public static int ToLayoutSize(string value)
        {
            switch (value)
            {
                case null:
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
                default:
                    return (int)Math.Round(ToPixels(value, DisplayMetrics.Screen().Density));
            }
        }

        /// <summary>"12dp", "12dip", "12sp", "12px" or "12" to pixels.</summary>
        public static float ToPixels(string value, float density)
        {
            var number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            var unit = value.Substring(number.Length);
            var amount = float.Parse(number, CultureInfo.InvariantCulture);
            // In this stub sp is scaled by density alone and any other unit, such as pt, in or mm,
            // is taken as pixels; Android scales sp by the font scale as well and converts pt, in
            // and mm.
            return unit == "dp" || unit == "dip" || unit == "sp" ? amount * density : amount;
        }
    }
}

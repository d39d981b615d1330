// Part of the Android host stand-in: what an APK's resource table gives. The app's ids come from its
// Resource class (named by [assembly: ResourceDesigner] in Resource.designer.cs) and its resource
// files from the app assembly's embedded resources, named as in the Resources folder
// ("layout/toast.xml", "values/strings.xml").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Runtime;

namespace Android.Content.Res
{
    /// <summary>
    /// Only files directly under "values/" are read for values, so qualified folders such as
    /// values-land or values-night never supply one, where Android would choose among them by the
    /// current configuration.
    /// </summary>
    internal static class ResourceTable
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private static readonly object Gate = new object();
        private static Assembly _app;
        private static Type _resource;
        private static Dictionary<int, (string Kind, string Name)> _names;
        private static Dictionary<(string Kind, string Name), string> _values;

        /// <summary>The id of an app resource ("id", "toolbar"), or 0 when there is none.</summary>
        public static int IdOf(string kind, string name)
        {
            Load();
            var nested = _resource?.GetNestedType(KindClass(kind), BindingFlags.Public);
            var field = nested?.GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field != null && field.FieldType == typeof(int) ? (int)field.GetValue(null) : 0;
        }

        /// <summary>The kind ("layout", "id", …) and name of an app resource id.</summary>
        public static (string Kind, string Name) NameOf(int id)
        {
            Load();
            if (_names != null && _names.TryGetValue(id, out var name))
                return name;
            throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x", CultureInfo.InvariantCulture));
        }

        public static int[] Styleable(string name)
        {
            Load();
            var nested = _resource?.GetNestedType("Styleable", BindingFlags.Public);
            return nested?.GetField(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as int[];
        }

        /// <summary>The XML file of a layout or menu id, parsed.</summary>
        public static XElement Xml(int id)
        {
            var (kind, name) = NameOf(id);
            using (var stream = Open(kind + "/" + name + ".xml"))
            {
                if (stream == null)
                    throw new Resources.NotFoundException("File res/" + kind + "/" + name + ".xml from resource ID #0x" + id.ToString("x"));
                return XDocument.Load(stream).Root;
            }
        }

        /// <summary>The bytes of a drawable file (any extension), or null for a missing or XML one.</summary>
        public static byte[] DrawableBytes(int id)
        {
            var (kind, name) = NameOf(id);
            Load();
            // The first embedded file named kind/name plus any extension other than .xml is taken;
            // density folders such as drawable-hdpi do not match this prefix, so there is no
            // per-density choice as on Android.
            var resourceName = _app?.GetManifestResourceNames()
                .FirstOrDefault(n => n.StartsWith(kind + "/" + name + ".", StringComparison.Ordinal) && !n.EndsWith(".xml", StringComparison.Ordinal));
            if (resourceName == null)
                return null;
            using (var stream = _app.GetManifestResourceStream(resourceName))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        /// <summary>A string, color or dimension value from the values/*.xml files, references followed.</summary>
        public static string Value(int id)
        {
            var (kind, name) = NameOf(id);
            return Value(kind, name) ?? throw new Resources.NotFoundException(kind + "/" + name + " has no value");
        }

        private static string Value(string kind, string name)
        {
            Load();
            for (var hops = 0; hops < 8 && _values.TryGetValue((kind, name), out var value); hops++)
            {
                if (!value.StartsWith("@", StringComparison.Ordinal) || !value.Contains('/'))
                    return value;
                var slash = value.IndexOf('/');
                kind = value.Substring(1, slash - 1);
                name = value.Substring(slash + 1);
            }
            return null;
        }

        private static Stream Open(string resourceName)
        {
            Load();
            return _app?.GetManifestResourceStream(resourceName);
        }

        private static string KindClass(string kind) => kind switch
        {
            "attr" => "Attribute",
            "dimen" => "Dimension",
            _ => char.ToUpperInvariant(kind[0]) + kind.Substring(1)
        };

        private static string KindOf(string nestedClass) => nestedClass switch
        {
            "Attribute" => "attr",
            "Dimension" => "dimen",
            _ => char.ToLowerInvariant(nestedClass[0]) + nestedClass.Substring(1)
        };

        private static void Load()
        {
            lock (Gate)
            {
                if (_resource != null)
                    return;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var designer = assembly.GetCustomAttribute<ResourceDesignerAttribute>();
                    if (designer == null || !designer.IsApplication)
                        continue;
                    _app = assembly;
                    _resource = assembly.GetType(designer.FullName);
                    break;
                }
                if (_resource == null)
                    return;
                _names = new Dictionary<int, (string, string)>();
                foreach (var nested in _resource.GetNestedTypes())
                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                        if (field.FieldType == typeof(int) && nested.Name != "Styleable")
                            _names[(int)field.GetValue(null)] = (KindOf(nested.Name), field.Name);
                _values = new Dictionary<(string, string), string>();
                foreach (var file in _app.GetManifestResourceNames().Where(n => n.StartsWith("values/", StringComparison.Ordinal)))
                    using (var stream = _app.GetManifestResourceStream(file))
                        foreach (var item in XDocument.Load(stream).Root.Elements())
                        {
                            var kind = item.Name.LocalName == "item" ? (string)item.Attribute("type") : item.Name.LocalName;
                            if (kind != null && item.Attribute("name") != null)
                                _values[(kind, (string)item.Attribute("name"))] = item.Value.Trim();
                        }
            }
        }
    }
}

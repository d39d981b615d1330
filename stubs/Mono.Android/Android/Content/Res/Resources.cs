// Stands in for Android.Content.Res of Mono.Android and the framework's Android.Resource ids. The
// app's resources are read from its resource table; the screen is the phone Xamarin.Essentials'
// stand-in describes (1080 x 1920 pixels at density 3, portrait).
using System;
using System.Globalization;
using Android.Util;

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        internal static readonly Resources App = new Resources();

        public Configuration Configuration { get; } = new Configuration();

        public DisplayMetrics DisplayMetrics { get; } = DisplayMetrics.Screen();

        public string GetString(int id) => ResourceTable.Value(id);

        public int GetColor(int id) => ParseColor(ResourceTable.Value(id));

        public int GetDimensionPixelSize(int id) =>
            (int)Math.Round(Views.Dimensions.ToPixels(ResourceTable.Value(id), DisplayMetrics.Density));

        /// <summary>The id of a named app resource; 0 for names it lacks, framework ones included.</summary>
        public int GetIdentifier(string name, string defType, string defPackage) =>
            defPackage == "android" ? 0 : ResourceTable.IdOf(defType, name);

        internal static int ParseColor(string value)
        {
            var hex = value.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            var argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return unchecked((int)(hex.Length == 6 ? 0xFF000000 | argb : argb));
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;

        public int ScreenWidthDp { get; set; } = 360;

        public int ScreenHeightDp { get; set; } = 640;
    }

    /// <summary>Styled attribute values: those the attribute set itself holds, else the defaults.</summary>
    public class TypedArray : Java.Lang.Object
    {
        private const string AppNamespace = "http://schemas.android.com/apk/res-auto";
        private readonly IAttributeSet _set;
        private readonly int[] _attrs;

        internal TypedArray(IAttributeSet set, int[] attrs)
        {
            _set = set;
            _attrs = attrs ?? new int[0];
        }

        public bool GetBoolean(int index, bool defValue) =>
            bool.TryParse(Raw(index), out var value) ? value : defValue;

        public int GetInteger(int index, int defValue) =>
            int.TryParse(Raw(index), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defValue;

        /// <summary>
        /// Recycle does nothing here, so reads after it and a second call still work; Android's
        /// TypedArray throws on a second recycle and on any read after it.
        /// </summary>
        public void Recycle()
        {
        }

        private string Raw(int index)
        {
            if (_set == null || index < 0 || index >= _attrs.Length)
                return null;
            return _set.GetAttributeValue(AppNamespace, ResourceTable.NameOf(_attrs[index]).Name);
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
        private readonly int[][] _states;
        private readonly int[] _colors;

        public ColorStateList(int[][] states, int[] colors)
        {
            _states = states;
            _colors = colors;
        }

        /// <summary>
        /// The first color is always the default here. Android takes the color of the first entry
        /// whose state list is empty, so the two differ when that entry is not first.
        /// </summary>
        public int DefaultColor => _colors.Length > 0 ? _colors[0] : 0;
    }
}

namespace Android
{
    /// <summary>The framework's own resource ids (android.R).</summary>
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int StateEnabled = 0x0101009e;
            public const int StateChecked = 0x010100a0;
            public const int StatePressed = 0x010100a7;
        }

        public sealed class Id
        {
            public const int Content = 0x01020002;
            public const int Message = 0x0102000b;
            public const int Button1 = 0x01020019;
            public const int Home = 0x0102002c;
        }
    }
}

// Stands in for Android.Net.Uri of Mono.Android: a parsed URI string.
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>Percent-encodes the UTF-8 bytes of all but letters, digits and _-!.~'()*, as Android does.</summary>
        public static string Encode(string s) => s == null ? null : System.Uri.EscapeDataString(s)
            .Replace("%21", "!").Replace("%27", "'").Replace("%28", "(").Replace("%29", ")").Replace("%2A", "*");

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        /// <summary>The last segment of the path, query and fragment left out.</summary>
        public string LastPathSegment
        {
            get
            {
                var path = _text;
                var end = path.IndexOfAny(new[] { '?', '#' });
                if (end >= 0) path = path.Substring(0, end);
                var schemeEnd = path.IndexOf("://", System.StringComparison.Ordinal);
                if (schemeEnd >= 0)
                {
                    var pathStart = path.IndexOf('/', schemeEnd + 3);
                    path = pathStart < 0 ? string.Empty : path.Substring(pathStart);
                }
                var segments = path.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
                return segments.Length == 0 ? null : System.Uri.UnescapeDataString(segments[segments.Length - 1]);
            }
        }

        public override string ToString() => _text;
    }
}

// Stands in for Android.Util of Mono.Android. Log goes to System.Diagnostics.Trace, which a host
// can listen to as logcat.
using System.Diagnostics;

namespace Android.Util
{
    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; private set; }
        public int HeightPixels { get; private set; }
        public int WidthPixels { get; private set; }

        /// <summary>The phone screen: 1080 x 1920 pixels at density 3, as Xamarin.Essentials' stand-in says.</summary>
        internal static DisplayMetrics Screen() => new DisplayMetrics
        {
            Density = 3,
            WidthPixels = 1080,
            HeightPixels = 1920
        };

        internal void SetTo(DisplayMetrics other)
        {
            Density = other.Density;
            WidthPixels = other.WidthPixels;
            HeightPixels = other.HeightPixels;
        }
    }

    public enum ComplexUnitType
    {
        Dip = 1
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Dip ? value * metrics.Density : value;
    }

    public sealed class Range : Java.Lang.Object
    {
        /// <summary>
        /// The lower bound is dropped in this stub, which has no Lower; Android's Range keeps both
        /// bounds and reports Lower too.
        /// </summary>
        internal Range(Java.Lang.Object lower, Java.Lang.Object upper)
        {
            Upper = upper;
        }

        public Java.Lang.Object Upper { get; }
    }

    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            var line = level + "/" + tag + ": " + msg;
            Trace.WriteLine(line);
            return line.Length;
        }
    }
}

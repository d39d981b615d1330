/*
 * Adds styled text only on Lollipop (API 21) and later, where the three-argument Append exists.
 * Older versions get the plain text with no span.
 */
using Android.OS;
using Android.Text;

namespace Brirarel.Util.Extensions
{
    static class SpannableStringBuilderExtensions
    {
        internal static void AppendStyledText(this SpannableStringBuilder stringBuilder, string text, Java.Lang.Object style, SpanTypes flags)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                stringBuilder.Append(text, style, flags);
            else
                stringBuilder.Append(text);
        }
    }
}

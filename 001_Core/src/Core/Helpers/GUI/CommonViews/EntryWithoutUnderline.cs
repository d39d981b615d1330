using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    /// <summary>
    /// Entry drawn without the platform underline; the Android renderer replaces its background
    /// with a transparent one.
    /// </summary>
    public class EntryWithoutUnderline : Entry
    {
    }
}

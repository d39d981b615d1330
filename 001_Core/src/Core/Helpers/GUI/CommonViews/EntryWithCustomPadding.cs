using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    /// <summary>
    /// Entry whose Android renderer removes the native top padding, so the text sits higher in
    /// the dialogs that use it.
    /// </summary>
    public class EntryWithCustomPadding : Entry
    {
    }
}

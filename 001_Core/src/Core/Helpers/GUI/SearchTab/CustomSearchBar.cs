using Xamarin.Forms;

namespace Core.Helpers.GUI.SearchTab
{
    /// <summary>
    /// Search field of the channel search. A type of its own so the app's style can give it the
    /// app font without touching other search bars.
    /// </summary>
    public class CustomSearchBar : SearchBar
    {
    }
}

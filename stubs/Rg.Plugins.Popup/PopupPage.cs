// Stands in for Rg.Plugins.Popup's PopupPage: Core.Helpers' CustomPopupPage derives from it, using
// only the parameterless constructor and Content, so a plain ContentPage is all it needs.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

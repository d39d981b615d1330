// Stand-in for Prism.Forms 7.2's XAML namespace, written from the project's XAML: <dryIoc:PrismApplication>,
// mvvm:ViewModelLocator.AutowirePartialView and prism:DialogLayout.*, all under xmlns "http://prismlibrary.com".
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.DryIoc")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Services.Dialogs")]

namespace Prism.Plugin.Popups
{
    // Stand-in for the Prism.Plugin.Popups namespace: 002's MainActivity imports it and uses none of
    // its members, so only the namespace has to exist.
    internal static class NamespaceMarker
    {
    }
}

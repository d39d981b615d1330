// Stands in for Sharpnado's ShadowType, which MainTabbedPage.xaml and ServersManagementPage set to
// None on a TabHostView.
namespace Sharpnado.Presentation.Forms.RenderedViews
{
    public enum ShadowType
    {
        None,
    }
}

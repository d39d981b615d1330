using Core.Helpers.GUI.CommonViews;
using Core.Helpers.GUI.Servers;
using Core.Helpers.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Servers
{
    public partial class ServersManagementPage : BaseContentPage
    {
    }
}

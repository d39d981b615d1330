/*
 * Which content the navigation panel shows: navigation items or the server list.
 */
namespace Brirarel.Models
{
    public enum NavigationPanelState
    {
        DisplayNavigationItems,
        DisplayServers
    }
}

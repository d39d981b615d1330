/*
 * How the server screen was reached: from the menu, the navigation screen, launch, or an empty
 * activity stack.
 */
namespace Brirarel.Models
{
    public enum ServerScreenTransitionType
    {
        WasOpenedFromMenu,
        WasOpenedFromNavigationScreen,
        WasOpenedAfterApplicationLaunch,
        WasOpenedDueToEmptyActivityStack
    }
}

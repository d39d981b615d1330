/*
 * Prism pub-sub event carrying a NavigationTabs value, which MainTabbedVm publishes when the
 * already-selected first tab is tapped again.
 */
using Prism.Events;

namespace Core.Helpers.GUI
{
    public class MainTabbedPageTabSelectedEvent : PubSubEvent<NavigationTabs>
    {
    }
}

/*
 * Prism pub-sub event carrying a tab position; MainTabbedVm assigns each published value to
 * SelectedTabIndex.
 */
using Prism.Events;

namespace Core.Helpers.GUI.Views
{
    public class SelectedTabChangedEvent : PubSubEvent<int>
    {
    }
}

/*
 * Holds a menu entry paired with the filter action it triggers.
 */
namespace Core.Helpers.GUI.Notifications
{
    class FilterContextMenuItem : Services.MenuItem
    {
        public FilterContextMenuAction ContextMenuAction { get; set; }
    }
}

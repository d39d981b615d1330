/*
 * Callbacks for moving a list item between positions and dismissing an item.
 */
namespace Brirarel.UIControls.Helpers
{
    public interface PusLogItemTouchHelper
    {
        bool OnItemMove(int fromPosition, int toPosition);

        void OnItemDismiss(int position);
    }
}

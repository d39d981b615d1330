/*
 * Callbacks a list view holder receives when it is selected and when it is cleared.
 */
namespace Brirarel.UIControls.Helpers
{
    public interface ItemTouchHelperViewHolder
    {
        void OnItemSelected();

        void OnItemClear();
    }
}

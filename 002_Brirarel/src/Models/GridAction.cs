/*
 * Actions on a grid: select it, edit it or delete it.
 */
namespace Brirarel.Models
{
    public enum GridAction
    {
        SelectGrid,
        EditGrid,
        DeleteGrid
    }
}

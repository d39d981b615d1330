/*
 * Holds the indexes of the two cells that were swapped. It has no event base type.
 */
namespace Brirarel.Models
{
    public class CellsSwappedEventArgs
    {
        public int FirstCellIndex { get; set; }
        public int SecondCellIndex { get; set; }
    }
}

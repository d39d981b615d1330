/*
 * Fixed grid sizes per orientation, given as columns by rows. A tablet gets 2x4 in portrait and
 * 3x3 in landscape, and a phone gets 1x3 and 2x2. All counts are nonzero, which keeps the
 * divisions in CellSizeCalculator defined.
 */
namespace Core.Helpers.ScrollableMultipicture
{
    public class ScrollableMultipictureLayout
    {
        public ScrollableMultipictureLayout(bool isTablet)
        {
            RowsInPortrait = isTablet ? 4 : 3;
            ColumnsInPortrait = isTablet ? 2 : 1;
            RowsInLandscape = isTablet ? 3 : 2;
            ColumnsInLandscape = isTablet ? 3 : 2;
        }

        public int RowsInPortrait { get; }

        public int ColumnsInPortrait { get; }

        public int RowsInLandscape { get; }

        public int ColumnsInLandscape { get; }

    }
}

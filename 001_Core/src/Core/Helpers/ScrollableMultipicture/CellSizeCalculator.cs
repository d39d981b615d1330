/*
 * Works out one grid cell's size by dividing the view's width and height by the layout's column
 * and row counts for the current orientation.
 */
using Core.Helpers.Helpers;

namespace Core.Helpers.ScrollableMultipicture
{
    public class CellSizeCalculator
    {
        private readonly ScrollableMultipictureLayout _layout;

        public CellSizeCalculator(ScrollableMultipictureLayout layout)
        {
            _layout = layout;
        }

        public Size Calculate(Size viewSize)
        {
            var width = viewSize.Width;
            var height = viewSize.Height;

            var isPortrait = height > width;

            // Portrait means height strictly greater than width, so a square view uses landscape
            // counts; for example, a 300x600 phone view gives cells of 300/1 by 600/3, which is
            // 300x200.
            var columnWidth = height > width ? width / _layout.ColumnsInPortrait : width / _layout.ColumnsInLandscape;
            var rowHeight = isPortrait ? height / _layout.RowsInPortrait : height / _layout.RowsInLandscape;

            return new Size(columnWidth, rowHeight);
        }
    }
}

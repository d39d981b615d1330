/*
 * Event data that pairs a cell of a scrollable multi-picture view, typed by its image type, with
 * the index of that cell.
 */
using System;

namespace Core.Helpers.ScrollableMultipicture
{
    public class MultipictureCellAppearEventArgs<TImage> : EventArgs
    {
        public MultipictureCellAppearEventArgs(int index, IScrollableMultipictureCell<TImage> scrollableMultipictureCell)
        {
            Index = index;
            ScrollableMultipictureCell = scrollableMultipictureCell;
        }

        public int Index { get; }

        public IScrollableMultipictureCell<TImage> ScrollableMultipictureCell { get; }
    }
}

/*
 * Records which multipicture cell is being dragged and the X and Y coordinates where the drag
 * began.
 */
using Brirarel.Views.Multipicture;

namespace Brirarel.Models
{
    public class MultipictureCellDraggingEventArgs
    {
        public MultipictureCellDraggingEventArgs(MultipictureCell cell, float initialX, float initialY)
        {
            Cell = cell;
            InitialX = initialX;
            InitialY = initialY;
        }

        public MultipictureCell Cell { get; set; }
        public float InitialX { get; set; }
        public float InitialY { get; set; }
    }
}

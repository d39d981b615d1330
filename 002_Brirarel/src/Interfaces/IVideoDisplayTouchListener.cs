/*
 * Callback for single taps that passes the tap position and the video display's size.
 */
using System.Drawing;

namespace Brirarel.Interfaces
{
    public interface IVideoDisplayTouchListener
    {
        void OnSingleTap(Point tapPosition, Size videoDisplaySize);
    }
}

/*
 * Fits a view to a frame's aspect ratio by keeping the view's width and deriving its height.
 */
using System.Drawing;

namespace Brirarel.Util
{
    static class FrameViewSizeAdjustor
    {
        public static Size CalculateAdjustedViewSizeByFrame(int frameWidth, int frameHeight, int viewWidth, int viewHeight)
        {
            int newViewWidth, newViewHeight;

            // Both branches compute viewWidth × frameHeight / frameWidth, and viewHeight only
            // picks the branch. Example: a 1920×1080 frame in a view 1080 wide gives a rate of
            // 0.5625 and a height of 607 after truncation.
            if (viewWidth < viewHeight)
            {
                double viewResizeRate = viewWidth / (double)frameWidth;
                newViewHeight = (int)(frameHeight * viewResizeRate);
                newViewWidth = viewWidth;
            }
            else
            {
                double frameResizeRate = frameWidth / (double)viewWidth;
                newViewHeight = (int)(frameHeight / frameResizeRate);
                newViewWidth = viewWidth;
            }

            return new Size(newViewWidth, newViewHeight);
        }
    }
}

/*
 * Shows single raw frames on a display that reports its width and height.
 */
using Common.Helpers;

namespace Brirarel.Interfaces
{
    public interface IMjpegDisplay
    {
        int DisplayWidth { get; }
        int DisplayHeight { get; }
        void ShowFrame(RawFrame frame);
    }
}

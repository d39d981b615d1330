using System;
using Core.Helpers.Cache;

namespace Core.Helpers.ScrollableMultipicture
{
    /// <summary>
    /// A new image for the cell at Index, showing the camera CameraId.
    /// </summary>
    public class FrameReceivedEventArgs<TImage> : EventArgs
    {
        public FrameReceivedEventArgs(int index, Guid cameraId, IImageWrapper<TImage> image)
        {
            Index = index;
            CameraId = cameraId;
            Image = image;
        }

        public int Index { get; }

        public Guid CameraId { get; }

        public IImageWrapper<TImage> Image { get; }
    }
}

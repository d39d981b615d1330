/*
 * Carries the id of the camera whose connection was judged lost.
 */
using System;

namespace Brirarel.Models
{
    public class LostConnectionEventArgs
    {
        public LostConnectionEventArgs(Guid cameraId)
        {
            CameraId = cameraId;
        }

        public Guid CameraId { get; set; }
    }
}

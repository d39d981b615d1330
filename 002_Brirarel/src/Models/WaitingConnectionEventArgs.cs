/*
 * Carries the id of the camera that is still waiting for a frame.
 */
using System;

namespace Brirarel.Models
{
    public class WaitingConnectionEventArgs
    {
        public WaitingConnectionEventArgs(Guid cameraId)
        {
            CameraId = cameraId;
        }

        public Guid CameraId { get; set; }
    }
}

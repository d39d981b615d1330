/*
 * Carries the frames collected in one poll, keyed by camera id. Only cameras that had a frame
 * appear.
 */
using Common.Helpers;
using System;
using System.Collections.Generic;

namespace Brirarel.Models
{
    public class MultipitureFramesEventArgs : EventArgs
    {
        public MultipitureFramesEventArgs(Dictionary<Guid, RawFrame> frames)
        {
            Frames = frames;
        }

        public Dictionary<Guid, RawFrame> Frames { get; set; }
    }
}

/*
 * Holds a camera's display name, enabled flag and identifier as plain settable properties.
 */
using System;

namespace Core.Helpers.ChannelsTree
{
    public class CameraInfo
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public Guid Id { get; set; }
    }
}

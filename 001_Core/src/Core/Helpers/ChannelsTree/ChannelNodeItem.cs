/*
 * Per-node state for the channel tree; nodes flagged IsSecurityObject act as groups whose Checked
 * value follows their camera descendants.
 */
using System;

namespace Core.Helpers.ChannelsTree
{
    public class ChannelNodeItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool Collapsed { get; set; }
        public bool IsSecurityObject { get; set; }
        public bool Checked { get; set; }
        public int IndexNumber { get; set; }
        public bool Highlighted { get; set; }
    }
}

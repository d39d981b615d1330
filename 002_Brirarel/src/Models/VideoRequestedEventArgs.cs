/*
 * Carries the connection parameters for a requested channel video and whether real-time viewing is
 * allowed for it.
 */
using Common.Helpers;
using System;

namespace Brirarel.Models
{
    public class VideoRequestedEventArgs : EventArgs
    {
        public VideoRequestedEventArgs(ChannelConnectionParams channelConnectionParams, bool realTimeAllowed)
        {
            ChannelConnectionParams = channelConnectionParams;
            RealtimeAllowed = realTimeAllowed;
        }

        public ChannelConnectionParams ChannelConnectionParams { get; set; }
        public bool RealtimeAllowed { get; set; }
    }
}

using System;
using System.Collections.Generic;
using Core.Helpers.ChannelsTree;

namespace Core.Helpers.Storage
{
    /// <summary>
    /// What a server reported about itself on the last connect: ids, version, channels, channel
    /// tree, stream resolutions and features.
    /// </summary>
    public interface IServerConfig
    {
        List<Channel> ActiveChannels { get; }

        IEnabledFeatures EnabledFeatures { get; }

        /// <summary>
        /// Id of the configuration (the root Id attribute).
        /// </summary>
        Guid ConfigId { get; set; }

        /// <summary>
        /// Id of the server itself (the SenderId attribute); push messages name it.
        /// </summary>
        Guid ServerId { get; set; }

        Version VersionOfServer { get; set; }

        Resolution HighResolution { get; set; }

        Resolution MiddleResolution { get; set; }

        Resolution LowResolution { get; set; }

        TreeNode<ChannelNodeItem> SecObjectInfo { get; set; }

        void AddActiveChannel(Channel channel);

        IServerConfig GetCopy();
    }
}

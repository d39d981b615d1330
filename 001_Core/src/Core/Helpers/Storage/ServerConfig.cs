using System;
using System.Collections.Generic;
using Core.Helpers.ChannelsTree;

namespace Core.Helpers.Storage
{
    /// <summary>
    /// Configuration of one server as loaded on connect. Before the first connect it holds empty
    /// ids, version 0.0, the default stream sizes and an empty channel tree.
    /// </summary>
    public class ServerConfig : IServerConfig
    {
        public ServerConfig()
        {
            ActiveChannels = new List<Channel>();
            EnabledFeatures = new EnabledFeatures();
            VersionOfServer = new Version(0, 0);
            HighResolution = new Resolution(1280, 720);
            MiddleResolution = new Resolution(240, 180);
            LowResolution = new Resolution(120, 90);
            SecObjectInfo = new XmlSecObjectInfo().GetTree();
        }

        public List<Channel> ActiveChannels { get; }

        public IEnabledFeatures EnabledFeatures { get; }

        public Guid ConfigId { get; set; }

        public Guid ServerId { get; set; }

        public Version VersionOfServer { get; set; }

        public Resolution HighResolution { get; set; }

        public Resolution MiddleResolution { get; set; }

        public Resolution LowResolution { get; set; }

        public TreeNode<ChannelNodeItem> SecObjectInfo { get; set; }

        /// <summary>
        /// Only enabled channels are active; a disabled one is left out without notice.
        /// </summary>
        public void AddActiveChannel(Channel channel)
        {
            if (channel.IsEnabled)
            {
                ActiveChannels.Add(channel);
            }
        }

        /// <summary>
        /// The copy has its own channel list and feature flags; channels, resolutions and the
        /// tree are shared with this config.
        /// </summary>
        public IServerConfig GetCopy()
        {
            var copy = new ServerConfig
            {
                ConfigId = ConfigId,
                ServerId = ServerId,
                VersionOfServer = VersionOfServer,
                HighResolution = HighResolution,
                MiddleResolution = MiddleResolution,
                LowResolution = LowResolution,
                SecObjectInfo = SecObjectInfo
            };

            copy.ActiveChannels.AddRange(ActiveChannels);
            copy.EnabledFeatures.IsProfilesSupported = EnabledFeatures.IsProfilesSupported;
            copy.EnabledFeatures.IsSmartAssistantSupported = EnabledFeatures.IsSmartAssistantSupported;
            copy.EnabledFeatures.CanReceiveSound = EnabledFeatures.CanReceiveSound;
            copy.EnabledFeatures.CanPtz = EnabledFeatures.CanPtz;
            copy.EnabledFeatures.CanRunUserScenarios = EnabledFeatures.CanRunUserScenarios;
            copy.EnabledFeatures.IsAnyFacesModuleEnabled = EnabledFeatures.IsAnyFacesModuleEnabled;
            copy.EnabledFeatures.CanReceivePush = EnabledFeatures.CanReceivePush;
            return copy;
        }

        /// <summary>
        /// Tab-indented multi-line dump for logs, in the style of EnabledFeatures.ToString.
        /// </summary>
        public override string ToString()
        {
            return $"ConfigId = {ConfigId}\n\t" +
                   $"ServerId = {ServerId}\n\t" +
                   $"VersionOfServer = {VersionOfServer}\n\t" +
                   $"ActiveChannels = {ActiveChannels.Count}\n\t" +
                   $"HighResolution = {FormatResolution(HighResolution)}\n\t" +
                   $"MiddleResolution = {FormatResolution(MiddleResolution)}\n\t" +
                   $"LowResolution = {FormatResolution(LowResolution)}\n\t" +
                   EnabledFeatures;
        }

        static string FormatResolution(Resolution resolution)
        {
            return resolution == null ? "none" : $"{resolution.Width}x{resolution.Height}";
        }
    }
}

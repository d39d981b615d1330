using System;
using System.Collections.Generic;
using System.Linq;
using Core.Helpers.ChannelsTree;
using Core.Helpers.Network;
using Core.Helpers.Storage;

namespace Core.Helpers.GUI.TreesAndSearch
{
    /// <summary>
    /// Builds the channel tree of the connected server from its configuration: the folders of the
    /// security objects with their cameras, under a header named after the server. Cameras take
    /// their names from the active channels; unknown or disabled cameras and the folders left
    /// empty are dropped. The server's own tree is not changed.
    /// </summary>
    public class ChannelTreeBuilder : IChannelTreeBuilder
    {
        private readonly IConnectionServerManager _connectionServerManager;

        public ChannelTreeBuilder(IConnectionServerManager connectionServerManager)
        {
            _connectionServerManager = connectionServerManager;
        }

        public List<TreeNodeVm> BuildChannelsTree(bool isCheckable)
        {
            return BuildChannelsTree(Guid.Empty, new List<Guid>(), isCheckable);
        }

        /// <summary>
        /// Nodes come in display order (each folder before its contents), all expanded and
        /// visible. Without a server or without a camera to show, the list is empty.
        /// </summary>
        public List<TreeNodeVm> BuildChannelsTree(Guid selectedCameraId, List<Guid> currentCameras, bool isCheckable)
        {
            var result = new List<TreeNodeVm>();
            var server = _connectionServerManager.CurrentServer;
            var config = server?.ServerConfig;
            if (config?.SecObjectInfo == null)
            {
                return result;
            }

            var root = CopyTree(config.SecObjectInfo, null, new HashSet<TreeNode<ChannelNodeItem>>());

            // A camera reported twice keeps its first description.
            var channels = config.ActiveChannels
                .GroupBy(channel => channel.CameraId)
                .ToDictionary(group => group.Key, group => group.First());
            var cameras = channels.Values
                .Select(channel => new CameraInfo { Id = channel.CameraId, Name = channel.Name, Enabled = channel.IsEnabled })
                .ToList();
            TreeUtils.MapChannelIdsToNames(root.GetAllNodes(), cameras);

            if (root.GetAllNodes().All(node => node.Item.IsSecurityObject))
            {
                return result;
            }

            var header = new CheckableChannelsTreeNodeVm(Guid.Empty, server.Name, isCheckable, 0, null)
            {
                IsParentNode = true,
                IsExpanded = true,
                // The header is not collapsed: the tree ignores taps on level 0.
                IsExpandable = false
            };
            result.Add(header);

            var current = new HashSet<Guid>(currentCameras ?? new List<Guid>());
            AddChildren(root, header, result, channels, current, selectedCameraId, isCheckable);
            return result;
        }

        /// <summary>
        /// Copies the nodes reachable from the root, each once. A cloud account's tree lists the
        /// nested nodes of its servers both under their folders and under its root; a node already
        /// copied under its folder is skipped where it shows up again.
        /// </summary>
        private static TreeNode<ChannelNodeItem> CopyTree(TreeNode<ChannelNodeItem> node, TreeNode<ChannelNodeItem> copyParent, HashSet<TreeNode<ChannelNodeItem>> copied)
        {
            var item = node.Item ?? new ChannelNodeItem();
            var copy = new TreeNode<ChannelNodeItem>(new ChannelNodeItem
            {
                Id = item.Id,
                Name = item.Name,
                IsSecurityObject = item.IsSecurityObject,
                IndexNumber = item.IndexNumber
            }, copyParent);
            copied.Add(node);

            var nested = new HashSet<TreeNode<ChannelNodeItem>>(node.Children.SelectMany(child => child.GetAllNodes().Where(n => n != child)));
            foreach (var child in node.Children)
            {
                if (copied.Contains(child) || nested.Contains(child))
                {
                    continue;
                }

                copy.Add(CopyTree(child, copy, copied));
            }

            return copy;
        }

        private static void AddChildren(TreeNode<ChannelNodeItem> node, CheckableChannelsTreeNodeVm parentVm, List<TreeNodeVm> result,
            Dictionary<Guid, Channel> channels, HashSet<Guid> currentCameras, Guid selectedCameraId, bool isCheckable)
        {
            foreach (var child in node.Children)
            {
                var item = child.Item;
                var childVm = new CheckableChannelsTreeNodeVm(item.Id, item.Name, isCheckable, parentVm.Level + 1, parentVm);
                if (item.IsSecurityObject)
                {
                    childVm.IsParentNode = true;
                    childVm.IsExpandable = true;
                    childVm.IsExpanded = true;
                }
                else
                {
                    var channel = channels[item.Id];
                    childVm.IsPtzEnabled = channel.IsPtzEnabled;
                    childVm.IsSoundEnabled = channel.IsSoundEnabled;
                    childVm.IsInCurrentView = currentCameras.Contains(item.Id);
                    childVm.IsSelected = item.Id == selectedCameraId;
                }

                parentVm.ChildNodes.Add(childVm);
                result.Add(childVm);

                if (item.IsSecurityObject)
                {
                    AddChildren(child, childVm, result, channels, currentCameras, selectedCameraId, isCheckable);
                }
            }
        }
    }
}

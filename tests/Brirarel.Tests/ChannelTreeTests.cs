using System;
using System.Collections.Generic;
using System.Linq;
using Core.Helpers.ChannelsTree;
using Core.Helpers.GUI.TreesAndSearch;
using Core.Helpers.Network;
using Core.Helpers.Storage;
using Xunit;

namespace Brirarel.Tests
{
    /// <summary>
    /// The channel tree of the search tab and the view editor, built from the
    /// connected server's configuration.
    /// </summary>
    public class ChannelTreeTests
    {
        private static readonly Guid Entrance = Guid.NewGuid();
        private static readonly Guid Lobby = Guid.NewGuid();
        private static readonly Guid Parking = Guid.NewGuid();
        private static readonly Guid Removed = Guid.NewGuid();

        // Cameras get their names and features from the active channels; disabled or unknown
        // cameras and the folders they leave empty are dropped, under a header named after the
        // server. The cameras of the current view and the selected one are marked, the nodes are
        // linked so that ticking the header ticks every camera, and the server's own tree stays as
        // it was. A cloud account's merged tree, which lists nested nodes twice, gives each once.
        [Fact]
        public void TreeOfTheConnectedServerShowsItsEnabledCamerasInTheirFolders()
        {
            var server = new SelfManagedServer { ServersStorageId = Guid.NewGuid(), Name = "Office" };
            server.ServerConfig.SecObjectInfo = new XmlSecObjectInfo
            {
                ChildSecObjects =
                {
                    new XmlSecObjectInfo
                    {
                        Name = "Building", Id = Guid.NewGuid(),
                        ChildSecObjects = { new XmlSecObjectInfo { Name = "Floor 1", Id = Guid.NewGuid(), ChildChannels = { Entrance, Lobby } } }
                    },
                    new XmlSecObjectInfo { Name = "Storage", Id = Guid.NewGuid(), ChildChannels = { Removed } },
                    new XmlSecObjectInfo { Name = "Empty", Id = Guid.NewGuid() }
                },
                ChildChannels = { Parking }
            }.GetTree();
            server.ServerConfig.AddActiveChannel(new Channel(Entrance, server) { Name = "Entrance", IsEnabled = true, IsPtzEnabled = true, IsSoundEnabled = true });
            server.ServerConfig.AddActiveChannel(new Channel(Lobby, server) { Name = "Lobby", IsEnabled = false });
            server.ServerConfig.AddActiveChannel(new Channel(Parking, server) { Name = "Parking", IsEnabled = true });
            var manager = new ConnectionServerManager(null, null, null, null) { CurrentServer = server };
            var builder = new ChannelTreeBuilder(manager);

            var tree = builder.BuildChannelsTree(Parking, new List<Guid> { Entrance }, true).Cast<CheckableChannelsTreeNodeVm>().ToList();

            Assert.Equal(new[] { (0, "Office"), (1, "Building"), (2, "Floor 1"), (3, "Entrance"), (1, "Parking") },
                tree.Select(node => (node.Level, node.Text)));
            Assert.Equal(new[] { true, true, true, false, false }, tree.Select(node => node.IsParentNode));
            var entrance = tree[3];
            var parking = tree[4];
            Assert.Equal((Entrance, true, true, true, false), (entrance.ChannelId, entrance.IsPtzEnabled, entrance.IsSoundEnabled, entrance.IsInCurrentView, entrance.IsSelected));
            Assert.Equal((Parking, false, true), (parking.ChannelId, parking.IsInCurrentView, parking.IsSelected));
            Assert.Same(tree[2], entrance.ParentNode);
            Assert.True(tree.All(node => node.IsCheckable && node.IsVisible));

            tree[0].IsChecked = true;
            Assert.True(entrance.IsChecked == true && parking.IsChecked == true);

            Assert.Equal(new[] { "Building", "Storage", "Empty" }, server.ServerConfig.SecObjectInfo.Children.Where(n => n.Item.IsSecurityObject).Select(n => n.Item.Name));

            var cloudTree = new TreeNode<ChannelNodeItem>(new ChannelNodeItem(), null);
            cloudTree.Children.AddRange(server.ServerConfig.SecObjectInfo.GetAllNodes());
            server.ServerConfig.SecObjectInfo = cloudTree;
            Assert.Equal(tree.Select(node => (node.Level, node.Text)),
                builder.BuildChannelsTree(false).Select(node => (node.Level, node.Text)));

            manager.CurrentServer = null;
            Assert.Empty(builder.BuildChannelsTree(false));
        }
    }
}

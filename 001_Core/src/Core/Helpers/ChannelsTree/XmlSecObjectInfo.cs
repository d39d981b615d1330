/*
 * Holds a security object with its nested security objects and channel ids, and converts it into a
 * TreeNode hierarchy. GetTree makes a root with an empty name and Guid.Empty id, then Traverse
 * fills it depth first. Within each node, the child security objects are added before its
 * channels.
 */
using System;
using System.Collections.Generic;

namespace Core.Helpers.ChannelsTree
{
    public class XmlSecObjectInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<XmlSecObjectInfo> ChildSecObjects = new List<XmlSecObjectInfo>();
        public List<Guid> ChildChannels = new List<Guid>();

        public TreeNode<ChannelNodeItem> GetTree()
        {
            var root = new TreeNode<ChannelNodeItem>(new ChannelNodeItem
            {
                Name = string.Empty, Id = Guid.Empty, IsSecurityObject = true, Collapsed = false
            }, null);
            Traverse(this, root);
            return root;
        }

        public void Traverse(XmlSecObjectInfo node, TreeNode<ChannelNodeItem> tree)
        {
            foreach (var child in node.ChildSecObjects)
            {
                var treeNode = new TreeNode<ChannelNodeItem>(new ChannelNodeItem
                {
                    Name = child.Name, Id = child.Id, IsSecurityObject = true, Collapsed = false
                }, tree);
                tree.Add(treeNode);

                Traverse(child, treeNode);
            }
            var i = 0;
            foreach (var channelGuid in node.ChildChannels)
            {
                // Channels are named by their Guid text, which MapChannelIdsToNames in TreeUtils
                // can replace with a camera name. IndexNumber counts from 0 within each node, in
                // list order.
                var channel = new ChannelNodeItem { Name = channelGuid.ToString(), Id = channelGuid, IsSecurityObject = false, Collapsed = false, IndexNumber = i++};
                tree.Add(channel);
            }
        }
    }
}

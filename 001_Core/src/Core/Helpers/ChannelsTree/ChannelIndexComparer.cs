/*
 * Orders channel tree nodes by ascending IndexNumber of their items, returning the difference of
 * the two indexes.
 */
using System.Collections.Generic;

namespace Core.Helpers.ChannelsTree
{
    public class ChannelIndexComparer : IComparer<TreeNode<ChannelNodeItem>>
    {
        public int Compare(TreeNode<ChannelNodeItem> x, TreeNode<ChannelNodeItem> y)
        {
            return x.Item.IndexNumber - y.Item.IndexNumber;
        }
    }
}

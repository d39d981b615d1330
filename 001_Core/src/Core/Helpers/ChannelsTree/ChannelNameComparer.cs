/*
 * Orders channel tree nodes by item name using the current culture's rules while ignoring letter
 * case, so "cam B" sorts after "Cam a".
 */
using System;
using System.Collections.Generic;

namespace Core.Helpers.ChannelsTree
{
    public class ChannelNameComparer : IComparer<TreeNode<ChannelNodeItem>>
    {
        public int Compare(TreeNode<ChannelNodeItem> x, TreeNode<ChannelNodeItem> y)
        {
            return string.Compare(x.Item.Name, y.Item.Name, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}

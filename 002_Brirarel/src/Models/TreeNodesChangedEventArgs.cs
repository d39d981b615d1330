/*
 * Carries the channel tree nodes that changed.
 */
using Core.Helpers.ChannelsTree;
using System.Collections.Generic;

namespace Brirarel.Models
{
    public class TreeNodesChangedEventArgs
    {
        public List<TreeNode<ChannelNodeItem>> ChangedNodes { get; set; }
    }
}

/*
 * Helpers for a flat list of channel tree nodes in which security-object nodes and channel nodes
 * are interleaved. SortChannelsList sorts each run of adjacent channels without moving the
 * security objects. MapChannelIdsToNames gives channels their camera names and prunes disabled or
 * unknown channels, along with any security objects left empty. The two searches filter nodes by a
 * case-insensitive substring of the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Helpers.ChannelsTree
{
    public static class TreeUtils
    {
        public static void SortChannelsList(List<TreeNode<ChannelNodeItem>> channelsList, IComparer<TreeNode<ChannelNodeItem>> comparer)
        {
            // Each range is a pair of start index and count describing one run of consecutive
            // channel nodes.
            var ranges = new List<Tuple<int, int>>();
            var channelStarts = new List<int>();
            for (var i = 0; i < channelsList.Count; i++)
            {
                if (!channelsList.ElementAt(i).Item.IsSecurityObject)
                {
                    channelStarts.Add(i);
                }
            }

            if (channelStarts.Count == 0)
            {
                return;
            }

            var rangeStart = channelStarts.ElementAt(0);
            var rangeCount = 0;
            // Trace for [S, C, C, S, C], where S is a security object and C a channel. The channel
            // starts are 1, 2 and 4. The gap between 2 and 4 closes range (1, 2), and the last
            // range (4, 1) is added after the loop. Each run is then sorted in place while the S
            // nodes keep their positions.
            for (var i = 0; i < channelStarts.Count - 1; i++)
            {
                var c1 = channelStarts.ElementAt(i);
                var c2 = channelStarts.ElementAt(i + 1);
                rangeCount ++; 
                if (c2 - c1 != 1)
                {
                    ranges.Add(new Tuple<int, int>(rangeStart, rangeCount));
                    rangeStart = c2;
                    rangeCount = 0;
                }
            }
            ranges.Add(new Tuple<int, int>(rangeStart, rangeCount + 1));

            foreach (var range in ranges)
            {
                channelsList.Sort(range.Item1, range.Item2, comparer);
            }
        }

        public static void MapChannelIdsToNames(List<TreeNode<ChannelNodeItem>> treeNodes, List<CameraInfo> cameras)
        {
            var nodesToRemove = new List<TreeNode<ChannelNodeItem>>();
            // ToDictionary throws if two cameras share an id.
            var curFound = cameras.ToDictionary(cam => cam.Id, cam => cam);
            foreach (var t in treeNodes)
            {
                if (t.Item.IsSecurityObject)
                {
                    continue;
                }

                if (curFound.TryGetValue(t.Item.Id, out var cam))
                {
                    if (cam.Enabled)
                    {
                        t.Item.Name = cam.Name;
                    }
                    else
                    {
                        nodesToRemove.Add(t);
                    }
                }
                else
                {
                    nodesToRemove.Add(t);
                }
            }

            foreach (var node in nodesToRemove)
            {
                // Each removed channel is detached from its parent before the flat list is
                // filtered.
                node.Parent?.Children.Remove(node);
            }
            // Matching by Item.Id removes every list node that shares an id with a removed node.
            treeNodes.RemoveAll(n => nodesToRemove.Exists(e => e.Item.Id == n.Item.Id));
            var emptySecurityObjects = treeNodes
                .Where(node => node.Item.IsSecurityObject)
                .Where(so => !so.Children.Any())
                .ToList();
            // Repeats until no empty security object is left, because removing one can empty its
            // parent. For example, a security object whose only child is another security object
            // holding just a disabled camera is removed in the second pass.
            while (emptySecurityObjects.Any())
            {
                foreach (var node in emptySecurityObjects)
                {
                    node.Parent?.Children.Remove(node);
                    treeNodes.Remove(node);
                }
                emptySecurityObjects = treeNodes
                    .Where(node => node.Item.IsSecurityObject)
                    .Where(so => !so.Children.Any())
                    .ToList();
            }
        }

        public static List<TreeNode<ChannelNodeItem>> SearchByName(List<TreeNode<ChannelNodeItem>> channels, string textToFind)
        {
            return channels.Where(n => n.Item.Name.IndexOf(textToFind, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        public static Task<List<TreeNode<ChannelNodeItem>>> SearchByNameAsync(List<TreeNode<ChannelNodeItem>> channels, string textToFind, CancellationToken token)
        {
            // Cancellation is checked before each node, and the catch returns the matches found so
            // far instead of faulting. A token already cancelled before Task.Run starts the work
            // cancels the task instead.
            return Task.Run(() =>
            {
                var resultList = new List<TreeNode<ChannelNodeItem>>();
                try
                {
                    foreach (var channelNode in channels)
                    {
                        token.ThrowIfCancellationRequested();
                        if (channelNode.Item.Name.IndexOf(textToFind, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            resultList.Add(channelNode);
                        }
                    }
                    return resultList;
                }
                catch (Exception)
                {
                    return resultList;
                }
            }, token);
        }
    }
}

/*
 * Connects a shared ChannelsTreeModel to a view layer that subclasses supply through three
 * abstract hooks. Each public action first changes node state through the model and then hands the
 * affected nodes to the hooks that refresh, remove or insert rows. Collapsing or expanding a
 * security object asks the model for the descendants whose visibility changed, and passes them to
 * RemoveNodesBehindNode or InsertNodesBehindNode with the security object as the anchor.
 * CollapseAll handles the deepest security objects first and ExpandAll the shallowest first, and
 * each finishes with a single UpdateTreeNodes call.
 */
using System.Collections.Generic;
using System.Linq;

namespace Core.Helpers.ChannelsTree
{
    public abstract class ChannelTreeController
    {
        private readonly ChannelsTreeModel _treeModel;
        private readonly bool _commitChangesImmediately;

        /// <summary>
        /// Redraws the given nodes from their current item state; every public action calls it
        /// last.
        /// </summary>
        protected abstract void UpdateTreeNodes(List<TreeNode<ChannelNodeItem>> nodes);

        /// <summary>
        /// Removes the given descendant rows that follow the anchor node in the view.
        /// </summary>
        protected abstract void RemoveNodesBehindNode(TreeNode<ChannelNodeItem> node, List<TreeNode<ChannelNodeItem>> children, bool commitChanges = true);

        /// <summary>
        /// Inserts the given descendant rows directly after the anchor node in the view.
        /// </summary>
        protected abstract void InsertNodesBehindNode(TreeNode<ChannelNodeItem> node, List<TreeNode<ChannelNodeItem>> children, bool commitChanges = true);

        protected ChannelTreeController(ChannelsTreeModel treeModel, bool commitChangesImmediately = true)
        {
            _treeModel = treeModel;
            _commitChangesImmediately = commitChangesImmediately;
        }

        public bool CheckNode(TreeNode<ChannelNodeItem> node)
        {
            // The model applies the check or uncheck and reports every node whose state it
            // touched, including all security objects.
            var changedNodes = _treeModel.CheckNode(node, out var checkStatus);
            UpdateTreeNodes(changedNodes);
            return checkStatus;
        }

        public void CollapseOrExpandSecurityObjectNode(TreeNode<ChannelNodeItem> node)
        {
            // A security object counts as collapsed when all its children are collapsed, and one
            // with no children also counts as collapsed, so it takes the expand path.
            if (node.Children.All(n => n.Item.Collapsed))
            {
                ExpandSecurityObject(node, true);
            }
            else
            {
                CollapseSecurityObject(node, true);
            }

            UpdateTreeNodes(new List<TreeNode<ChannelNodeItem>> { node });
        }

        public void CollapseAll(List<TreeNode<ChannelNodeItem>> items)
        {
            var secObjects = items.Where(n => n.Item.IsSecurityObject).ToList();
            // Sorts by descending depth so nested security objects collapse before their
            // ancestors, e.g. depths 0, 2, 1 become 2, 1, 0.
            secObjects.Sort((first, second) => second.CalculateDepth() - first.CalculateDepth());
            var count = secObjects.Count;
            var index = 0;
            foreach (var node in secObjects)
            {
                if (!node.Children.All(n => n.Item.Collapsed))
                {
                    if (_commitChangesImmediately)
                    {
                        CollapseSecurityObject(node, true);
                    }
                    else
                    {
                        // isLast is true only at the final position of the sorted list, e.g. index
                        // 2 when there are 3 entries.
                        var isLast = index == count - 1;
                        CollapseSecurityObject(node, isLast);
                    }
                }

                index++;
            }

            // Refreshes the objects at the shallowest depth, which sorting places last; on an empty
            // list the filter never runs, so Last is not reached.
            var changedRootNodes = secObjects.Where(n => n.CalculateDepth() == secObjects.Last().CalculateDepth()).ToList();
            UpdateTreeNodes(changedRootNodes);
        }

        public void ExpandAll(List<TreeNode<ChannelNodeItem>> items)
        {
            var secObjects = items.Where(n => n.Item.IsSecurityObject).ToList();
            // Sorts by ascending depth so parents expand before their nested security objects,
            // e.g. depths 2, 0, 1 become 0, 1, 2.
            secObjects.Sort((first, second) => first.CalculateDepth() - second.CalculateDepth());
            var count = secObjects.Count;
            var index = 0;
            foreach (var node in secObjects)
            {
                if (node.Children.All(n => n.Item.Collapsed))
                {
                    if (_commitChangesImmediately)
                    {
                        ExpandSecurityObject(node, true);
                    }
                    else
                    {
                        var isLast = index == count - 1;
                        ExpandSecurityObject(node, isLast);
                    }
                }

                index++;
            }

            // Refreshes every security object taken from the input list, whether or not its state
            // changed.
            UpdateTreeNodes(secObjects);
        }

        private void CollapseSecurityObject(TreeNode<ChannelNodeItem> secObj, bool commitChanges)
        {
            // The model sets the direct children to collapsed and returns every descendant row
            // that should leave the view.
            var children = _treeModel.CollapseSecurityObject(secObj);
            RemoveNodesBehindNode(secObj, children, true);
        }

        private void ExpandSecurityObject(TreeNode<ChannelNodeItem> secObj, bool commitChanges)
        {
            // The model sets the direct children to expanded and returns the descendant rows that
            // should reappear.
            var children = _treeModel.ExpandSecurityObject(secObj);
            InsertNodesBehindNode(secObj, children, true);
        }
    }
}

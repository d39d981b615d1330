/*
 * Owns the check, collapse and highlight state of the channel tree and returns, from each
 * operation, the nodes whose display must be refreshed. Cameras are the nodes not flagged
 * IsSecurityObject, and the number of checked cameras in Tree is capped by the limit given at
 * construction. After any check change, UpdateSecurityObjects recomputes every security object's
 * Checked flag from its camera descendants and adds those objects to the returned list. Collapsing
 * and expanding change only the Collapsed flags of a security object's direct children, so deeper
 * nodes keep their own expansion state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Helpers.ChannelsTree
{
    public class ChannelsTreeModel
    {
        /// <summary>
        /// Upper bound on checked cameras; CanCheckMore, FillGrid and CheckSecurityObject all
        /// compare against it.
        /// </summary>
        private readonly int _maxAmountOfCheckedCameras;

        /// <summary>
        /// The nodes the model scans; only nodes in this list count toward SelectedCameras and get
        /// their flags refreshed by UpdateSecurityObjects and HighlightNode.
        /// </summary>
        public List<TreeNode<ChannelNodeItem>> Tree { get; }

        public ChannelsTreeModel(List<TreeNode<ChannelNodeItem>> tree, int maxAmountOfCheckedCameras)
        {
            Tree = tree;
            _maxAmountOfCheckedCameras = maxAmountOfCheckedCameras;
        }

        /// <summary>
        /// Rebuilt on every read by filtering Tree, so its count always reflects the current
        /// Checked flags.
        /// </summary>
        public List<TreeNode<ChannelNodeItem>> SelectedCameras =>
            Tree
                .Where(n => !n.Item.IsSecurityObject && n.Item.Checked)
                .ToList();

        public List<TreeNode<ChannelNodeItem>> CollapseSecurityObject(TreeNode<ChannelNodeItem> secObjNode)
        {
            var changedNodes = new List<TreeNode<ChannelNodeItem>>();
            CollapseOrExpandNode(secObjNode, changedNodes, true, true);
            return changedNodes;
        }

        public List<TreeNode<ChannelNodeItem>> ExpandSecurityObject(TreeNode<ChannelNodeItem> secObjNode)
        {
            var changedNodes = new List<TreeNode<ChannelNodeItem>>();
            CollapseOrExpandNode(secObjNode, changedNodes, true, false);
            return changedNodes;
        }

        /// <summary>
        /// Dispatches on node kind; checkStatus reports whether the click ended with a selection
        /// rather than a rejection or a full clear.
        /// </summary>
        public List<TreeNode<ChannelNodeItem>> CheckNode(TreeNode<ChannelNodeItem> node, out bool checkStatus)
        {
            return node.Item.IsSecurityObject ? CheckSecurityObject(node, out checkStatus) : CheckCamera(node, out checkStatus);
        }

        /// <summary>
        /// Follows Parent links to the topmost ancestor and returns the node itself when it has no
        /// parent; Collapsed flags are not consulted.
        /// </summary>
        public TreeNode<ChannelNodeItem> GetHighestVisibleParentNode(TreeNode<ChannelNodeItem> node)
        {
            var checkedNode = node;
            while (checkedNode.Parent != null)
            {
                checkedNode = checkedNode.Parent;
            }

            return checkedNode;
        }

        /// <summary>
        /// Clears the flag on every highlighted node in Tree before setting it on the given node,
        /// and returns the cleared nodes plus the given one.
        /// </summary>
        public List<TreeNode<ChannelNodeItem>> HighlightNode(TreeNode<ChannelNodeItem> node)
        {
            var changedNodes = new List<TreeNode<ChannelNodeItem>>();
            foreach (var treeNode in Tree)
            {
                if (treeNode.Item.Highlighted)
                {
                    treeNode.Item.Highlighted = false;
                    changedNodes.Add(treeNode);
                }
            }

            node.Item.Highlighted = true;
            changedNodes.Add(node);
            return changedNodes;
        }

        /// <summary>
        /// Checks unchecked cameras in Tree order until the limit is reached, e.g. with a limit of
        /// 9 and 6 already selected it checks the next 3.
        /// </summary>
        public List<TreeNode<ChannelNodeItem>> FillGrid()
        {
            var remainingCheckCapacity = _maxAmountOfCheckedCameras - SelectedCameras.Count;
            var uncheckedCameras = Tree.Where(n => !n.Item.IsSecurityObject && !n.Item.Checked);
            var changedNodes = new List<TreeNode<ChannelNodeItem>>();
            foreach (var camera in uncheckedCameras)
            {
                if (remainingCheckCapacity == 0)
                {
                    break;
                }

                camera.Item.Checked = true;
                changedNodes.Add(camera);
                remainingCheckCapacity--;
            }

            changedNodes.AddRange(UpdateSecurityObjects());
            return changedNodes;
        }

        /// <summary>
        /// Clears Checked on every node in Tree, including security objects, before recomputing the
        /// security object flags.
        /// </summary>
        public List<TreeNode<ChannelNodeItem>> UncheckAllCameras()
        {
            var changedNodes = new List<TreeNode<ChannelNodeItem>>();
            foreach (var treeNode in Tree)
            {
                if (treeNode.Item.Checked)
                {
                    treeNode.Item.Checked = false;
                    changedNodes.Add(treeNode);
                }
            }
            changedNodes.AddRange(UpdateSecurityObjects());
            return changedNodes;
        }

        /// <summary>
        /// Shared recursion for collapse and expand; isRootNode is true only on the first call, and
        /// only then are Collapsed flags written.
        /// </summary>
        private void CollapseOrExpandNode(TreeNode<ChannelNodeItem> node, List<TreeNode<ChannelNodeItem>> changedNodes, bool isRootNode, bool collapse)
        {
            if (collapse)
            {
                foreach (var child in node.Children)
                {
                    if (isRootNode)
                    {
                        // Only the direct children of the clicked security object are marked, so
                        // nested nodes remember their own state for the next expand.
                        child.Item.Collapsed = true;
                    }

                    changedNodes.Add(child);

                    // Recurses into a child whose children are all expanded, and also into a leaf
                    // because All is true on an empty list, which then adds nothing.
                    if (child.Children.All(c => !c.Item.Collapsed))
                    {
                        CollapseOrExpandNode(child, changedNodes, false, true);
                    }
                }
            }
            else
            {
                foreach (var child in node.Children)
                {
                    if (isRootNode)
                    {
                        child.Item.Collapsed = false;
                        changedNodes.Add(child);
                    }
                    else if (!child.Item.Collapsed)
                    {
                        changedNodes.Add(child);
                    }

                    // Recurses only into a child that has at least one expanded child, so fully
                    // collapsed branches and leaves contribute nothing further.
                    if (!child.Children.All(c => c.Item.Collapsed))
                    {
                        CollapseOrExpandNode(child, changedNodes, false, false);
                    }
                }
            }
        }

        private List<TreeNode<ChannelNodeItem>> CheckSecurityObject(TreeNode<ChannelNodeItem> secObj, out bool checkStatus)
        {
            var changedNodes = new List<TreeNode<ChannelNodeItem>>();
            // GetAllNodes excludes the security object only when it is a root, but the camera
            // filter drops it in either case.
            var childCameras = secObj.GetAllNodes().Where(n => !n.Item.IsSecurityObject).ToList();
            var checkedCameras = SelectedCameras.Count;
            var uncheckedChildCameras = childCameras.Where(n => !n.Item.Checked).ToList();
            var canCheckMore = CanCheckMore;
            checkStatus = true;
            // When the limit is reached or every child camera is already checked, the click clears
            // all of the group's cameras instead of adding more.
            if (!canCheckMore || !uncheckedChildCameras.Any())
            {
                var anyChildCameraWasChecked = false;
                foreach (var childCamera in childCameras)
                {
                    anyChildCameraWasChecked |= childCamera.Item.Checked;
                    childCamera.Item.Checked = false;
                    changedNodes.Add(childCamera);
                }

                // checkStatus is false when nothing in the group had been checked, i.e. the click
                // could not select anything.
                checkStatus = anyChildCameraWasChecked;
            }
            else
            {
                foreach (var camera in uncheckedChildCameras)
                {
                    if (!canCheckMore)
                    {
                        break;
                    }

                    camera.Item.Checked = true;
                    // Counts each new check against the limit, e.g. with a limit of 4, 2 selected
                    // and 3 unchecked children, the first two get checked and the loop stops
                    // before the third.
                    canCheckMore = ++checkedCameras < _maxAmountOfCheckedCameras;
                    changedNodes.Add(camera);
                }
            }

            changedNodes.AddRange(UpdateSecurityObjects());
            return changedNodes;
        }

        private List<TreeNode<ChannelNodeItem>> CheckCamera(TreeNode<ChannelNodeItem> camera, out bool checkStatus)
        {
            var changedNodes = new List<TreeNode<ChannelNodeItem>> { camera };
            checkStatus = true;
            // A check attempt at the limit is rejected with checkStatus false and leaves the
            // camera unchanged, while an uncheck always succeeds.
            if (!CanCheckMore && !camera.Item.Checked)
            {
                checkStatus = false;
            }

            if (CanCheckMore || camera.Item.Checked)
            {
                camera.Item.Checked = !camera.Item.Checked;
            }

            changedNodes.AddRange(UpdateSecurityObjects());
            return changedNodes;
        }

        private bool CanCheckMore => SelectedCameras.Count < _maxAmountOfCheckedCameras;

        /// <summary>
        /// A security object becomes checked only when all its camera descendants are checked, and
        /// one with no camera descendants becomes checked because All is true on an empty set.
        /// </summary>
        private List<TreeNode<ChannelNodeItem>> UpdateSecurityObjects()
        {
            var updatedNodes = new List<TreeNode<ChannelNodeItem>>();
            var securityObjects = Tree.Where(n => n.Item.IsSecurityObject);
            foreach (var securityObj in securityObjects)
            {
                securityObj.Item.Checked = securityObj.GetAllNodes()
                    .Where(n => !n.Item.IsSecurityObject)
                    .All(n => n.Item.Checked);

                updatedNodes.Add(securityObj);
            }

            return updatedNodes;
        }
    }
}

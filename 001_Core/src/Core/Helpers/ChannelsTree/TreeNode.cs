/*
 * Generic tree node that keeps a parent link and an ordered list of children, with helpers to add
 * children, measure depth and flatten a subtree in pre-order.
 */
using System.Collections.Generic;

namespace Core.Helpers.ChannelsTree
{
    public class TreeNode<T>
    {
        public TreeNode(T item, TreeNode<T> parent)
        {
            Children = new List<TreeNode<T>>();
            Item = item;
            Parent = parent;
        }

        public TreeNode<T> Parent { get; set; }

        public T Item { get; set; }

        public List<TreeNode<T>> Children { get; protected set; }

        /// <summary>
        /// Counts parent links up to the root, so a root has depth 0 and its child has depth 1.
        /// </summary>
        public int CalculateDepth()
        {
            var depth = 0;
            TreeNode<T> node = this;
            while (node.Parent != null)
            {
                depth++;
                node = node.Parent;
            }

            return depth;
        }

        public void Add(T item)
        {
            var node = new TreeNode<T>(item, this);
            Children.Add(node);
        }

        /// <summary>
        /// Sets the node's Parent to this before appending it, so depth and upward walks go through
        /// this node.
        /// </summary>
        public void Add(TreeNode<T> node)
        {
            node.Parent = this;
            Children.Add(node);
        }

        /// <summary>
        /// Returns the subtree in pre-order and includes the node itself only when it has a parent,
        /// so on a root it returns just the descendants.
        /// </summary>
        public List<TreeNode<T>> GetAllNodes()
        {
            var nodes = new List<TreeNode<T>>();
            if (Parent != null)
            {
                nodes.Add(this);
            }

            foreach (var child in Children)
            {
                nodes.AddRange(child.GetAllNodes());
            }

            return nodes;
        }
    }
}

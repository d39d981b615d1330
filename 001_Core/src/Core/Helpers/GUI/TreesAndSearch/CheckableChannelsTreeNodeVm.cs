using System;
using System.Collections.Generic;

namespace Core.Helpers.GUI.TreesAndSearch
{
    /// <summary>
    /// Node of the channel tree: a camera, a folder of the server's configuration or the header
    /// of the tree. Folders and the header carry their own id (the header Guid.Empty) as ChannelId.
    /// </summary>
    public class CheckableChannelsTreeNodeVm : TreeNodeVm
    {
        public CheckableChannelsTreeNodeVm(Guid channelId, string text, bool isCheckable, int level, CheckableChannelsTreeNodeVm parent) : base(level, parent)
        {
            ChannelId = channelId;
            Text = text;
            IsCheckable = isCheckable;
            IsVisible = true;
        }

        public Guid ChannelId { get; }

        /// <summary>
        /// Shows the check box; trees for choosing one camera have none.
        /// </summary>
        public bool IsCheckable { get; }

        /// <summary>
        /// The camera is in the view shown on the monitoring tab.
        /// </summary>
        public bool IsInCurrentView
        {
            get => NotifyPropertyGet(() => IsInCurrentView);
            set => NotifyPropertySet(() => IsInCurrentView, value);
        }

        /// <summary>
        /// The camera the choice starts from, e.g. the one in the cell being changed.
        /// </summary>
        public bool IsSelected
        {
            get => NotifyPropertyGet(() => IsSelected);
            set => NotifyPropertySet(() => IsSelected, value);
        }

        public bool IsPtzEnabled
        {
            get => NotifyPropertyGet(() => IsPtzEnabled);
            set => NotifyPropertySet(() => IsPtzEnabled, value);
        }

        public bool IsSoundEnabled
        {
            get => NotifyPropertyGet(() => IsSoundEnabled);
            set => NotifyPropertySet(() => IsSoundEnabled, value);
        }

        /// <summary>
        /// Expands the collapsed folders above the node, outermost first, so the node is in the
        /// visible list, then asks the tree to scroll to it and highlight it.
        /// </summary>
        public void Focus()
        {
            var ancestors = new Stack<TreeNodeVm>();
            for (var node = ParentNode; node != null; node = node.ParentNode)
            {
                ancestors.Push(node);
            }

            foreach (var ancestor in ancestors)
            {
                if (!ancestor.IsExpanded)
                {
                    ChangeExpandedState(ancestor);
                }
            }

            RaiseNeedFocusing();
        }
    }
}

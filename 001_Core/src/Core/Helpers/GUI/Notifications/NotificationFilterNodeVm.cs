/*
 * Tree node used by the notification filters that adds a Guid identifying the camera or system
 * behind each checkbox.
 */
using System;
using Core.Helpers.GUI.TreesAndSearch;

namespace Core.Helpers.GUI.Notifications
{
    public class NotificationFilterNodeVm : TreeNodeVm
    {
        public NotificationFilterNodeVm(Guid id, string text, bool isChecked, int level, NotificationFilterNodeVm parent) : base(level, parent)
        {
            Id = id;
            Text = text;
            IsChecked = isChecked;
            IsVisible = true;
        }

        /// <summary>
        /// Guid.Empty is used for header nodes that stand for no real item.
        /// </summary>
        public Guid Id { get; }
    }
}

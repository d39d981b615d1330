/*
 * Builds a cancelable list dialog whose items are the added action titles. Each item runs its
 * action with the notification index passed to Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Brirarel.UIControls
{
    public class PushActionsDialogBulder : AlertDialog.Builder
    {
        public PushActionsDialogBulder(Context context) : base(context) { }

        readonly Dictionary<string, Action<int>> _actionsDictionary = new Dictionary<string, Action<int>>();

        public void AddAction(string title, Action<int> action)
        {
            // Titles are dictionary keys, so adding the same title twice throws.
            _actionsDictionary.Add(title, action);
        }

        public AlertDialog Create(int notificationMessageIndex)
        {
            SetCancelable(true);
            var actionsMenu = _actionsDictionary.Keys.ToArray();
            SetItems(actionsMenu, (sender, args) =>
            {
                // Finds the action by its position in the same dictionary the titles came from. A
                // position past the end yields no action, and nothing runs.
                _actionsDictionary.ElementAtOrDefault(args.Which).Value?.Invoke(notificationMessageIndex);
            });

            return Create();
        }
    }
}

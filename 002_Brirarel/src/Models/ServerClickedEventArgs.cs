/*
 * Pairs the chosen server action with the Android view that was clicked.
 */
using Android.Views;
using System;

namespace Brirarel.Models
{
    public class ServerClickedEventArgs : EventArgs
    {
        public View View { get; set; }
        public ServerAction Action { get; set; }

        public ServerClickedEventArgs(ServerAction action, View view)
        {
            View = view;
            Action = action;
        }
    }
}

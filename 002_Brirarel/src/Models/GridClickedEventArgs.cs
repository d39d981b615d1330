/*
 * Pairs the chosen grid action with the Android view that raised the click.
 */
using System;
using Android.Views;

namespace Brirarel.Models
{
    public class GridClickedEventArgs : EventArgs
    {
        public GridAction Action { get; set; }
        public View View { get; set; }

        public GridClickedEventArgs(GridAction action, View view)
        {
            Action = action;
            View = view;
        }
    }
}

using System;

namespace Core.Helpers.Storage
{
    /// <summary>
    /// The view that was added, removed or updated, and which of the three it was.
    /// </summary>
    public class ViewsChangedActionEventArgs : EventArgs
    {
        public ViewsChangedActionEventArgs(ViewsChangedAction viewsChangedAction, GridView view)
        {
            ViewsChangedAction = viewsChangedAction;
            View = view;
        }

        public ViewsChangedAction ViewsChangedAction { get; }

        public GridView View { get; }
    }
}

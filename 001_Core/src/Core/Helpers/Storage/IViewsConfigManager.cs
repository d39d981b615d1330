using System;
using System.Collections.Generic;

namespace Core.Helpers.Storage
{
    /// <summary>
    /// Adds, edits and removes the views of the current server and reports each change.
    /// </summary>
    public interface IViewsConfigManager
    {
        event EventHandler<ViewsChangedActionEventArgs> ViewWasChanged;

        List<GridView> GetAllViews();

        void SaveView(GridView view);

        void SaveViews(List<GridView> views);

        void RemoveView(GridView view);
    }
}

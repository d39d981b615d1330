using System;
using System.Collections.Generic;
using System.Linq;
using Core.Helpers.Network;

namespace Core.Helpers.Storage
{
    /// <summary>
    /// Keeps the views of the connected server in its stored entry: a view saved under a new id is
    /// added, under a known id it replaces the old one; every change is saved and reported.
    /// </summary>
    public class ViewsConfigManager : IViewsConfigManager
    {
        private readonly IConnectionServerManager _connectionServerManager;
        private readonly IServersStorage _serversStorage;

        public ViewsConfigManager(IConnectionServerManager connectionServerManager, IServersStorage serversStorage)
        {
            _connectionServerManager = connectionServerManager;
            _serversStorage = serversStorage;
        }

        public event EventHandler<ViewsChangedActionEventArgs> ViewWasChanged;

        public List<GridView> GetAllViews()
        {
            return _connectionServerManager.CurrentServer?.Views.ToList();
        }

        public void SaveView(GridView view)
        {
            var server = _connectionServerManager.CurrentServer;
            var index = server.Views.FindIndex(v => v.ViewId == view.ViewId);
            if (index < 0)
                server.Views.Add(view);
            else
                server.Views[index] = view;

            _serversStorage.SaveServer(server);
            ViewWasChanged?.Invoke(this, new ViewsChangedActionEventArgs(index < 0 ? ViewsChangedAction.Add : ViewsChangedAction.Update, view));
        }

        /// <summary>
        /// Stores the views in the given order, in place of the server's list.
        /// </summary>
        public void SaveViews(List<GridView> views)
        {
            var server = _connectionServerManager.CurrentServer;
            server.Views.Clear();
            server.Views.AddRange(views);

            _serversStorage.SaveServer(server);
            foreach (var view in views)
                ViewWasChanged?.Invoke(this, new ViewsChangedActionEventArgs(ViewsChangedAction.Update, view));
        }

        public void RemoveView(GridView view)
        {
            var server = _connectionServerManager.CurrentServer;
            if (server.Views.RemoveAll(v => v.ViewId == view.ViewId) == 0)
                return;

            _serversStorage.SaveServer(server);
            ViewWasChanged?.Invoke(this, new ViewsChangedActionEventArgs(ViewsChangedAction.Remove, view));
        }
    }
}

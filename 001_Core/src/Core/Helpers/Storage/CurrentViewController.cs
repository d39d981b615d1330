/*
 * Tracks which grid view of the current server is shown, storing the choice as the server's
 * LastViewId and persisting it. It reacts to view add, remove and update notifications by
 * switching to a view or announcing it again.
 */
using Core.Helpers.Network;
using System;
using System.Linq;

namespace Core.Helpers.Storage
{
    public class CurrentViewController : ICurrentViewController
    {
        readonly IConnectionServerManager _connectionServerManager;
        readonly IServersStorage _serversStorage;

        public CurrentViewController(IConnectionServerManager connectionServerManager, IServersStorage serversStorage, IViewsConfigManager viewsConfigManager)
        {
            viewsConfigManager.ViewWasChanged += OnViewWasChanged;
            _connectionServerManager = connectionServerManager;
            _serversStorage = serversStorage;
        }

        public event Action<GridView> CurrentViewChanged;

        /// <summary>
        /// Falls back to the first view when LastViewId matches none and saves that choice without
        /// raising CurrentViewChanged; throws if the server has no views.
        /// </summary>
        public GridView CurrentView
        {
            get
            {
                var lastViewId = _connectionServerManager.CurrentServer.LastViewId;
                var lastView = _connectionServerManager.CurrentServer.Views.FirstOrDefault(v => v.ViewId == lastViewId);

                if (lastView == null)
                {
                    lastView = _connectionServerManager.CurrentServer.Views.First();
                    ChangeCurrentView(lastView, false);
                }

                return lastView;
            }
        }

        /// <summary>
        /// Every change writes the server to storage before any listener is notified.
        /// </summary>
        public void ChangeCurrentView(GridView view, bool generateEvent = true)
        {
            var server = _connectionServerManager.CurrentServer;
            server.LastViewId = view.ViewId;
            _serversStorage.SaveServer(server);

            if (generateEvent)
                CurrentViewChanged?.Invoke(view);
        }

        private void OnViewWasChanged(object sender, ViewsChangedActionEventArgs e)
        {
            switch (e.ViewsChangedAction)
            {
                case ViewsChangedAction.Add:
                    ChangeCurrentView(e.View);
                    break;
                case ViewsChangedAction.Remove:
                    // Only removing the shown view moves the selection, to whatever view is first
                    // in the list.
                    if (_connectionServerManager.CurrentServer.LastViewId == e.View.ViewId)
                        ChangeCurrentView(_connectionServerManager.CurrentServer.Views[0]);
                    break;
                case ViewsChangedAction.Update:
                    // Reading CurrentView here may itself persist a fallback view; listeners hear
                    // only about updates to the shown view.
                    if (CurrentView.ViewId == e.View.ViewId)
                        CurrentViewChanged?.Invoke(e.View);
                    break;
            }
        }
    }
}

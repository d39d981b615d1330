/*
 * Android bitmap variant of the scrollable multipicture presenter. It keeps its own copy of the
 * connected server and the current grid, and gets server storage from the app container to persist
 * views. ChangeGrid picks the grid, passes its id to the base implementation and then asks the
 * view to reload, so the base always works on the grid chosen here.
 */
using System;
using System.Linq;
using Android.Graphics;
using Core.Helpers;
using Core.Helpers.Cache;
using Core.Helpers.Logging;
using Core.Helpers.ScrollableMultipicture;
using Core.Helpers.Storage;
using DryIoc;

namespace Brirarel.Presenters
{
    public class AndroidScrollableMultipicturePresenter : ScrollableMultipicturePresenter<Bitmap>
    {
        private readonly IServersStorage _serversRepository;
        private readonly IScrollableMultipictureView<Bitmap> _view;
        private IServer _connectedServer;
        private GridView _currentGrid;

        public AndroidScrollableMultipicturePresenter(IScrollableMultipictureFramesReceiver<Bitmap> frameReceiverForIdleState, 
            IScrollableMultipictureView<Bitmap> multipictureView, 
            IImageCache<Bitmap> cache, 
            IServer connectedServer, 
            Guid viewId,
            ILogger logger,
            int fpsInIdleState) : base (frameReceiverForIdleState, multipictureView, cache, connectedServer, viewId, logger, fpsInIdleState)
        {
            _connectedServer = connectedServer;
            _serversRepository = App.AppContainer.Resolve<IServersStorage>();
            _view = multipictureView;
        }

        public override void ChangeGrid(Guid gridId)
        {
            if (gridId != Guid.Empty)
            {
                var selectedView = _connectedServer.Views.ToList().Find(view => view.ViewId == gridId);
                // This is a reference comparison. Picking the grid object already shown reloads
                // the server from storage and fetches the grid again by the same id, so saved
                // edits appear. On the first call _currentGrid is null, so a found grid is simply
                // taken.
                if (ReferenceEquals(selectedView, _currentGrid))
                {
                    _connectedServer = _serversRepository.GetServer(_connectedServer.ServersStorageId);
                    _currentGrid = _connectedServer.Views.Find(view => view.ViewId == _currentGrid.ViewId);
                }
                else
                {
                    _currentGrid = selectedView;
                }
            }

            // An empty gridId leaves _currentGrid unchanged, so the current grid is shown again.
            base.ChangeGrid(_currentGrid.ViewId);
            _view.ReloadGrid();
        }
        
        protected override void SaveView()
        {
            _serversRepository.SaveServer(ConnectedServer);
        }
    }
}

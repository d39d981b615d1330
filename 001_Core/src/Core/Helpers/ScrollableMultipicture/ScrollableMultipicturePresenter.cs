using System;
using System.Collections.Generic;
using System.Linq;
using Common.Helpers;
using Common.Util;
using Core.Helpers.Cache;
using Core.Helpers.Logging;
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.Storage;

namespace Core.Helpers.ScrollableMultipicture
{
    /// <summary>
    /// Drives the scrollable grid: a cell index is the place of a camera in the current view, its
    /// cameras taken in slot order (those the server no longer has are left out). Frames come from
    /// the receiver for the visible cells; the last frame of each camera is kept in the preview
    /// cache. How an edited view is stored is the platform's part (SaveView).
    /// </summary>
    public abstract class ScrollableMultipicturePresenter<TImage>
    {
        private const string PreviewContentType = "image/jpeg";

        private readonly IScrollableMultipictureFramesReceiver<TImage> _framesReceiver;
        private readonly IScrollableMultipictureView<TImage> _view;
        private readonly IImageCache<TImage> _cache;
        private readonly ILogger _logger;
        private readonly int _fps;
        private readonly object _lockObj = new object();
        /// <summary>
        /// Guards the current view's cameras, which frames (on the receiver's thread) read while
        /// edits change them.
        /// </summary>
        private readonly object _gridLockObj = new object();
        /// <summary>
        /// The last state shown per camera, so a cell bound again shows it at once.
        /// </summary>
        private readonly Dictionary<Guid, PlayerState> _cameraStates = new Dictionary<Guid, PlayerState>();
        private readonly Dictionary<Guid, IImageWrapper<TImage>> _lastImages = new Dictionary<Guid, IImageWrapper<TImage>>();

        private GridView _currentGrid;
        private bool _isReceivingFrames;

        protected ScrollableMultipicturePresenter(IScrollableMultipictureFramesReceiver<TImage> framesReceiver,
            IScrollableMultipictureView<TImage> view,
            IImageCache<TImage> cache,
            IServer connectedServer,
            Guid viewId,
            ILogger logger,
            int fps)
        {
            _framesReceiver = framesReceiver;
            _view = view;
            _cache = cache;
            _logger = logger;
            _fps = fps;
            ConnectedServer = connectedServer;
            // An unknown view id falls back to the server's first view.
            _currentGrid = connectedServer.Views.FirstOrDefault(grid => grid.ViewId == viewId)
                ?? connectedServer.Views.FirstOrDefault();

            _framesReceiver.FrameReceived += OnFrameReceived;
            _framesReceiver.NoFramesTimeoutExceeded += OnNoFramesTimeoutExceeded;
            _framesReceiver.ConnectionLost += OnConnectionLost;
        }

        /// <summary>
        /// Number of cells of the current view.
        /// </summary>
        public int CamerasCount => GetCamerasWithPositionsOfCurrentView().Count;

        protected IServer ConnectedServer { get; }

        /// <summary>
        /// Cell index to camera, indices from 0 in slot order.
        /// </summary>
        public Dictionary<int, Channel> GetCamerasWithPositionsOfCurrentView()
        {
            var cameras = new Dictionary<int, Channel>();
            lock (_gridLockObj)
            {
                if (_currentGrid == null)
                {
                    return cameras;
                }

                var channels = ConnectedServer.ServerConfig?.ActiveChannels ?? new List<Channel>();
                foreach (var slot in _currentGrid.Cameras.OrderBy(pair => pair.Key))
                {
                    var channel = channels.FirstOrDefault(c => c.CameraId == slot.Value);
                    if (channel != null)
                    {
                        cameras.Add(cameras.Count, channel);
                    }
                }
            }

            return cameras;
        }

        /// <summary>
        /// Shows the view with this id; Guid.Empty or an id the server lacks keeps the current one.
        /// Frames stop until they are started for the new view.
        /// </summary>
        public virtual void ChangeGrid(Guid gridId)
        {
            StopReceivingFrames();

            var selectedGrid = ConnectedServer.Views.FirstOrDefault(grid => grid.ViewId == gridId);
            if (selectedGrid != null)
            {
                lock (_gridLockObj)
                {
                    _currentGrid = selectedGrid;
                }
            }
        }

        /// <summary>
        /// A cell shows its camera's title, the cached preview and the last known state; a camera
        /// without the right to live video shows as unauthorized.
        /// </summary>
        public void InitializeCell(IScrollableMultipictureCell<TImage> cell, int cellIndex)
        {
            if (!GetCamerasWithPositionsOfCurrentView().TryGetValue(cellIndex, out var camera))
            {
                return;
            }

            cell.SetTitle(camera.Name);

            var preview = _cache.Get(camera.CameraId.ToString());
            if (preview != null)
            {
                try
                {
                    var image = preview.GetImage();
                    if (image != null)
                    {
                        cell.ShowImage(image);
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "9C4E2B7A-5D13-4F86-B0A2-7E1C3D5F9A64", "Preview of a scrollable multipicture cell");
                }
            }

            cell.SetCellState(GetCameraState(camera));
        }

        /// <summary>
        /// Puts another camera in the cell (Guid.Empty removes the cell's camera); an index past
        /// the last cell adds the camera at the end. The view is saved.
        /// </summary>
        public void ChangeCamera(int cellIndex, Guid cameraId)
        {
            if (_currentGrid == null)
            {
                return;
            }

            if (cameraId == Guid.Empty)
            {
                RemoveCamera(cellIndex);
                return;
            }

            int? slot;
            bool isCountChanged;
            lock (_gridLockObj)
            {
                var countBefore = CamerasCount;
                slot = GetSlotOfCell(cellIndex);
                if (slot.HasValue)
                {
                    _currentGrid.Cameras[slot.Value] = cameraId;
                }
                else
                {
                    var nextSlot = _currentGrid.Cameras.Any() ? _currentGrid.Cameras.Keys.Max() + 1 : 0;
                    _currentGrid.Cameras.Add(nextSlot, cameraId);
                }

                isCountChanged = CamerasCount != countBefore;
            }

            SaveView();

            if (isCountChanged || !slot.HasValue)
            {
                StopReceivingFrames();
                _view.ReloadGrid();
                return;
            }

            RestartReceivingFramesIfNeeded();
            _view.ReloadCell(cellIndex);
        }

        /// <summary>
        /// Takes the cell's camera out of the view; the cameras after it move up one slot. The view
        /// is saved and shown again.
        /// </summary>
        public void RemoveCamera(int cellIndex)
        {
            lock (_gridLockObj)
            {
                var slot = GetSlotOfCell(cellIndex);
                if (!slot.HasValue)
                {
                    return;
                }

                var remaining = _currentGrid.Cameras
                    .Where(pair => pair.Key != slot.Value)
                    .OrderBy(pair => pair.Key)
                    .Select(pair => pair.Value)
                    .ToList();
                _currentGrid.Cameras.Clear();
                for (var i = 0; i < remaining.Count; i++)
                {
                    _currentGrid.Cameras.Add(i, remaining[i]);
                }
            }

            SaveView();
            StopReceivingFrames();
            _view.ReloadGrid();
        }

        /// <summary>
        /// Opens the cell's camera full screen, handing over the last frames received.
        /// </summary>
        public void NavigateToFullscreen(int cellIndex)
        {
            if (!GetCamerasWithPositionsOfCurrentView().TryGetValue(cellIndex, out var camera))
            {
                return;
            }

            var previews = new Dictionary<Guid, RawFrame>();
            lock (_lockObj)
            {
                foreach (var pair in _lastImages)
                {
                    var now = DateTime.UtcNow;
                    previews[pair.Key] = new RawFrame(new ByteDataChunk(pair.Value.ImageData), PreviewContentType, now, now)
                    {
                        CameraId = pair.Key
                    };
                }
            }

            _view.ShowFullscreenView(camera.CameraId, VideoModeTypes.Realtime, previews, _currentGrid);
        }

        public void StartReceivingFrames()
        {
            _isReceivingFrames = true;
            _framesReceiver.Start(GetCamerasWithPositionsOfCurrentView(), _fps);
        }

        public void StopReceivingFrames()
        {
            _isReceivingFrames = false;
            _framesReceiver.Stop();
        }

        public void UpdateVisibleItemsInterval(int firstVisibleItemIndex, int lastVisibleItemIndex)
        {
            _framesReceiver.UpdateVisibleInterval(firstVisibleItemIndex, lastVisibleItemIndex);
        }

        /// <summary>
        /// Stores the edited current view.
        /// </summary>
        protected abstract void SaveView();

        private int? GetSlotOfCell(int cellIndex)
        {
            lock (_gridLockObj)
            {
                if (_currentGrid == null)
                {
                    return null;
                }

                // The n-th known camera in slot order is the one of cell n.
                var known = 0;
                var channels = ConnectedServer.ServerConfig?.ActiveChannels ?? new List<Channel>();
                foreach (var slot in _currentGrid.Cameras.OrderBy(pair => pair.Key))
                {
                    if (channels.All(c => c.CameraId != slot.Value))
                    {
                        continue;
                    }

                    if (known == cellIndex)
                    {
                        return slot.Key;
                    }

                    known++;
                }

                return null;
            }
        }

        private void RestartReceivingFramesIfNeeded()
        {
            if (_isReceivingFrames)
            {
                StartReceivingFrames();
            }
        }

        private PlayerState GetCameraState(Channel camera)
        {
            if (!camera.AllowedRealtime)
            {
                return PlayerState.Unauthorized;
            }

            lock (_lockObj)
            {
                return _cameraStates.TryGetValue(camera.CameraId, out var state) ? state : PlayerState.Connecting;
            }
        }

        private void OnFrameReceived(object sender, FrameReceivedEventArgs<TImage> e)
        {
            try
            {
                _cache.Put(e.CameraId.ToString(), e.Image);

                var image = e.Image.GetImage();
                if (image == null)
                {
                    return;
                }

                bool isStateChanged;
                lock (_lockObj)
                {
                    _lastImages[e.CameraId] = e.Image;
                    isStateChanged = !_cameraStates.TryGetValue(e.CameraId, out var state) || state != PlayerState.Playing;
                    _cameraStates[e.CameraId] = PlayerState.Playing;
                }

                _view.ShowBitmap(image, e.Index);
                if (isStateChanged)
                {
                    _view.SetCellState(PlayerState.Playing, e.Index);
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "4A7D1F0E-9B36-4C52-8E2D-6F3B0A1C7E95", "Frame of a scrollable multipicture cell");
            }
        }

        private void OnNoFramesTimeoutExceeded(object sender, Guid cameraId)
        {
            SetStateOfCamera(cameraId, PlayerState.Connecting);
        }

        private void OnConnectionLost(object sender, Guid cameraId)
        {
            SetStateOfCamera(cameraId, PlayerState.NoConnection);
        }

        private void SetStateOfCamera(Guid cameraId, PlayerState state)
        {
            lock (_lockObj)
            {
                _cameraStates[cameraId] = state;
            }

            foreach (var pair in GetCamerasWithPositionsOfCurrentView().Where(pair => pair.Value.CameraId == cameraId))
            {
                _view.SetCellState(state, pair.Key);
            }
        }
    }
}

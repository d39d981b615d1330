/*
 * Drives a grid of live camera thumbnails. It chooses which saved view of the connected server is
 * shown, maps cell positions to camera ids, restarts the model's camera streams after changes, and
 * writes edited views back to server storage. The constructor wires the model's frame and
 * per-camera timeout events to view indicators. Frames are also shrunk into an image cache that is
 * loaded from disk at construction and flushed on each grid change. The current grid's Cameras
 * dictionary, keyed by cell position, is edited in place by swaps, hides and replacements before
 * SaveView stores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Common.Helpers;
using Core.Helpers.Cache;
using Core.Helpers.Storage;
using Brirarel.Cache;
using Brirarel.Interfaces;
using Brirarel.Models;
using Size = Core.Helpers.Helpers.Size;


namespace Brirarel.Presenters
{
    public class MultipicturePresenter
	{
	    private readonly IMultipictureView _view;
	    private readonly MultipictureModel _model;
	    private readonly IServersStorage _serversRepository;
	    private readonly ImageCache<Bitmap> _imageCache;

	    private GridView _currentGrid;
	    private IServer _connectedServer;
        
	    public MultipicturePresenter(IMultipictureView view, MultipictureModel model, IServer connectedServer, 
	        IServersStorage serversRepository, ImageCache<Bitmap> imageCache)
	    {
	        _view = view;
            _model = model;
            _model.FramesReceived += OnFramesReceived;
	        _model.WaitingFrameTimeoutElapsed += (object sender, WaitingConnectionEventArgs args) =>
	        {
                _view.ShowLoadIndicator(args.CameraId);
            };
	        _model.LostConnectionTimeoutElapsed += (object sender, LostConnectionEventArgs args) =>
            {
                _view.ShowNoConnectionIndicator(args.CameraId);
            };
	        _model.NoAuthorizationDetected += (object sender, Guid cameraId) =>
            {
                _view.ShowNoAutorizationMessage(cameraId);
            };
	        _connectedServer = connectedServer;
            _serversRepository = serversRepository;
	        _imageCache = imageCache;
	        // The cache is loaded once, here, so earlier thumbnails are in memory before the first
	        // grid change.
	        _imageCache.FetchFromDiskSafely();
	    }

	    public GridView CurrentGrid => _currentGrid;

	    public void ChangeGrid(Guid gridId)
	    {
	        // Flushing first persists the thumbnails gathered for the outgoing grid before the
	        // switch.
	        _imageCache.FlushToDiskSafely();

            if (gridId == Guid.Empty)
            {
                // An empty id means keep the current grid. When none has been chosen yet, the
                // server's first view is used.
                if (_currentGrid == null)
                {
                    _currentGrid = _connectedServer.Views[0];
                }
                _view.ShowGrid(_currentGrid);
            }
            else
            {
                GridView selectedView = _connectedServer.Views.Find(view => view.ViewId == gridId);
                if (_currentGrid == null || selectedView.ViewId != _currentGrid.ViewId)
                {
                    _currentGrid = selectedView;
                    _view.ShowGrid(selectedView);
                }
                else if (selectedView.ViewId == _currentGrid.ViewId)
                {
                    _connectedServer = _serversRepository.GetServer(_connectedServer.ServersStorageId);
                    _currentGrid = _connectedServer.Views.Find(view => view.ViewId == _currentGrid.ViewId);
                    _view.ShowGrid(_currentGrid);
                }
            }
            StartCameras();
        }

	    public Channel GetCameraByIdOrNull(Guid cameraId)
	    {
	        return _connectedServer.ServerConfig.ActiveChannels.FirstOrDefault(camera => camera.CameraId == cameraId);
        }

	    public void StartCameras()
        {
            //Находим для каждой камеры данные о текущем размере ячейки. На основании размера будет разрешение потока выбираться.
            ILookup<Guid, System.Drawing.Size> cellSizes = _currentGrid.Cameras.Values.Select(x => x).ToLookup(guid => guid, guid => _view.GetCellSize(guid));
            // Each camera id keys the cell size the view reports for it. A camera placed in two
            // cells gets two entries under one key.
            _model.StartCameras(cellSizes);
        }

	    public void StopCameras()
	    {
	        _model.StopCameras();
	    }

	    public void OnChangeCamera(int cellPosition, Guid newCameraId)
	    {
	        // Guid.Empty clears the cell. Any other id puts that camera in the cell, whether or
	        // not the cell was empty.
	        if (newCameraId == Guid.Empty)
	        {
	            HideCamera(cellPosition);
	        }
	        else
	        {
	            ReplaceCamera(cellPosition, newCameraId);
	        }
	        // Saving before restarting means the stored view matches the cameras that start
	        // streaming.
	        SaveView();
            StartCameras();
	    }

	    public void OnCellsSwapped(int firstCellPosition, int secondCellPosition)
	    {
	        var cameras = _currentGrid.Cameras;
	        bool firstCellHasCamera = cameras.ContainsKey(firstCellPosition);
	        bool secondCellHasCamera = cameras.ContainsKey(secondCellPosition);
	        // Example: cells 0→A and 3→B become 0→B and 3→A. With only 0→A, the entry moves to key
	        // 3 and key 0 disappears. Two empty cells change nothing and skip saving.
	        if (!firstCellHasCamera && !secondCellHasCamera)
	        {
	            return;
	        }

	        if (firstCellHasCamera && secondCellHasCamera)
	        {
	            Guid firstCameraId = cameras[firstCellPosition];
	            Guid secondCameraId = cameras[secondCellPosition];
	            cameras[firstCellPosition] = secondCameraId;
	            cameras[secondCellPosition] = firstCameraId;
	        }
            else if (firstCellHasCamera)
	        {
	            SwapWithEmptyCell(firstCellPosition, secondCellPosition);
	        }
	        else
	        {
	            SwapWithEmptyCell(secondCellPosition, firstCellPosition);
	        }

	        SaveView();
	    }

	    private void SaveView()
	    {
            // The edited grid replaces its stored copy at the same index, so the order of views in
            // the list is kept. If no view with that id exists, nothing is saved.
            var previousView= _connectedServer.Views.FirstOrDefault(v => v.ViewId == _currentGrid.ViewId);
            if (previousView != null)
            {
                var previousViewIndex= _connectedServer.Views.IndexOf(previousView);
                _connectedServer.Views.Remove(previousView);
                _connectedServer.Views.Insert(previousViewIndex, _currentGrid);
                _serversRepository.SaveServer(_connectedServer);
            }
        }

        /// <summary>
        /// Обработчик изменения ориентации экрана:
        /// перерисовывает все клетки текущего представления.
        /// </summary>
        public void UserChangeScreenOrientation()
        {
            _view.ShowGrid(_currentGrid);
        }

        private void SwapWithEmptyCell(int newPositionOfSwappingCell, int emptyCellPosition)
	    {
	        var cameras = _currentGrid.Cameras;
	        Guid oldCameraId = cameras[newPositionOfSwappingCell];
	        cameras.Remove(newPositionOfSwappingCell);
	        // Add does not collide here, because callers only pass a position that is missing from
	        // the dictionary.
	        cameras.Add(emptyCellPosition, oldCameraId);
        }

	    private void HideCamera(int cellPosition)
        {
            _currentGrid.Cameras.Remove(cellPosition);
            _view?.HideCell(cellPosition);
            _view?.SetCellId(cellPosition, Guid.Empty);
        }

        private void ReplaceCamera(int position, Guid newCameraId)
        {
            Channel newCamera = _connectedServer.ServerConfig.ActiveChannels.Find(cam => cam.CameraId == newCameraId);
            _view?.SetCellTitle(position, newCamera.Name);
            _view?.SetCellId(position, newCameraId);
            _view?.ShowLoadIndicator(newCameraId);

            var cameras = _currentGrid.Cameras;
            if (!cameras.ContainsKey(position))
            {
                cameras.Add(position, newCameraId);
            }
            else
            {
                cameras[position] = newCameraId;
            }

            _view?.ShowLoadIndicator(position);
        }

        private void OnFramesReceived(object sender, MultipitureFramesEventArgs multipitureFramesEventArgs)
        {
            var frames = multipitureFramesEventArgs.Frames;
            // Each frame is stored as a 100-pixel-square thumbnail keyed by the camera id string,
            // before the view shows the full frames.
            const int decrease = 100; // размер уменьшенной картинки для кэша
            var calculated = new Size(decrease, decrease);
            foreach (var (cameraId, frame) in frames)
            {
                _imageCache.Put(cameraId.ToString(), new BitmapWrapper(frame.Data.Buffer, calculated));
            }
            _view.ShowFrames(frames);
        }
	}
}

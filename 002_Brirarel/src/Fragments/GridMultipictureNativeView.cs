/*
 * Hosts a multi-camera grid as an Android native view: it inflates the layout for a grid type,
 * binds each cell to a camera or leaves it empty, and forwards taps, long presses, drags and menu
 * choices to a MultipicturePresenter. The presenter calls back through the IMultipictureView
 * methods to push frames, previews, titles and cell states. Cells are found by position or by
 * camera id in _camerasCellsList, which ShowGrid rebuilds for each grid. Lifecycle flags
 * (_isInitialized, _wasPaused, _wasViewChangeGridFail) decide when grids load and when cameras
 * start or stop, because creation, first appearance and presenter setup can happen in different
 * orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Common.Helpers;
using Core.Helpers;
using Core.Helpers.Cache;
using Core.Helpers.Localization;
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.Settings;
using Core.Helpers.SharedLogic;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using DryIoc;
using Brirarel.Controllers;
using Brirarel.Interfaces;
using Brirarel.NativeUICompatibility.Android;
using Brirarel.Util;
using Java.Lang;
using Java.Lang.Reflect;
using Brirarel.Presenters;
using Xamarin.Essentials;
using Xamarin.Forms;
using GridType = Brirarel.Fragments.AndroidGridType;
using GridView = Core.Helpers.Storage.GridView;
using PopupMenu = Android.Support.V7.Widget.PopupMenu;
using View = Android.Views.View;
using Manager;
using Brirarel.Models;
using Brirarel.Views.Multipicture;
using Size = System.Drawing.Size;


namespace Brirarel.Fragments
{
    internal class GridMultipictureNativeView : BaseMultipictureNativeView, IMultipictureView
    {
        public override event EventHandler<(int cellIndex, Guid cameraId)> ChangeCameraForPositionRequested;

        /// <summary>
        /// Decodes a whole batch of frames on a background task that draws into the grid view. Only
        /// one decode task runs at a time: while the previous one is still pending or running, the
        /// batch is dropped rather than queued.
        /// </summary>
        public void ShowFrames(Dictionary<Guid, RawFrame> frames)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Values are taken in the dictionary's enumeration order; the camera ids are
                // discarded here.
                var framesArray =  frames.Select(pair => pair.Value).ToArray();
                try
                {
                    if (_decodeTask == null)
                    {
                         _decodeTask = new MultipictureDecodeBitmapAsyncTask(_multipictureView);
                         _decodeTask.Execute(framesArray);
                    }
                    else if(_decodeTask.GetStatus() == AsyncTask.Status.Finished)
                    {
                        _decodeTask = new MultipictureDecodeBitmapAsyncTask(_multipictureView);
                        _decodeTask.Execute(framesArray);
                    }
                    else
                    {
                        return;
                    }
                }
                catch (ObjectDisposedException)
                {
                    _decodeTask = new MultipictureDecodeBitmapAsyncTask(_multipictureView);
                    _decodeTask.Execute(framesArray);
                }
                catch (System.Exception ex)
                {
                    AndroidApplicationManager.Log?.LogError(ex, 
                        "292B9786-A7A7-4F7E-9FC1-96417EA738B0", " mjpeg-");
                }
                
                
                // The tick count is passed by ref so the helper can advance it. A forced
                // collection happens only after 1500 has elapsed on that counter and free heap
                // headroom is low, which limits how often GC.Collect runs during streaming.
                if (TimeTickHelper.IsTimeOverRef(ref _lastTickCountWhenObjectsWasCollected, 1500) && IsNeedCollectObjects())
                {
                    GC.Collect();
                }
            });
        }

        /// <summary>
        /// A position with no registered cell is ignored, because List.Find returns null when
        /// nothing matches.
        /// </summary>
        public void SetCellTitle(int cellPosition, string title)
        {
            var cell = _camerasCellsList.Find(c => c.Position == cellPosition);
            if (cell == null)
            {
                return;
            }

            cell.Title.Text = title;
        }

        /// <summary>
        /// Only rebinds the cell's camera id; the title and picture stay as they were until the
        /// presenter updates them.
        /// </summary>
        public void SetCellId(int cellPosition, Guid newId)
        {
            var cell = _camerasCellsList.Find(c => c.Position == cellPosition);
            if (cell == null)
            {
                return;
            }

            cell.CameraId = newId;
        }

        /// <summary>
        /// Sets the cell's state to None; the camera id is kept, so frame and state lookups by that
        /// id still reach the cell.
        /// </summary>
        public void HideCell(int cellPosition)
        {
            var cell = _camerasCellsList.Find(c => c.Position == cellPosition);
            cell?.SetState(PlayerState.None);
        }

        /// <summary>
        /// Returns the cell size in physical pixels, as the view reports it. For example, a cell
        /// laid out at 320 by 180 pixels gives 320 by 180. When a camera fills several cells, only the first
        /// is measured; an unknown camera gives Size.Empty.
        /// </summary>
        public Size GetCellSize(Guid cellId)
        {
            // A camera shown in several cells matches all of them, so the list may hold more than
            // one cell.
            if (!TryGetCellForCameraId(cellId, out var cells))
            {
                return Size.Empty;
            }

            var firstCell = cells.First();

            return new Size(firstCell.Width, firstCell.Height);
        }

        public void ShowNoAutorizationMessage(Guid cellId)
        {
            SetStateForCell(cellId, PlayerState.Unauthorized);
        }

        /// <summary>
        /// Updates every cell bound to this camera id, on the UI thread.
        /// </summary>
        public void ShowLoadIndicator(Guid cellId)
        {
            SetStateForCell(cellId, PlayerState.Loading);
        }

        /// <summary>
        /// Looks the cell up by grid position instead of camera id, so it also works before a cell
        /// is bound to a camera.
        /// </summary>
        public void ShowLoadIndicator(int cellPosition)
        {
            var cell = _camerasCellsList.FirstOrDefault(multipictureCell => multipictureCell.Position == cellPosition);

            cell?.SetState(PlayerState.Loading);
        }

        public void ShowNoConnectionIndicator(Guid cellId)
        {
            SetStateForCell(cellId, PlayerState.NoConnection);
        }

        public void ShowPreview(Guid cellId, RawFrame frame)
        {
            ShowFrameInternal(cellId, frame, true);
        }

        /// <summary>
        /// Recreates the grid view for the grid's type and binds cells in layout order. A cell's
        /// index is the key into grid.Cameras. For example, a 2x2 grid with cameras {0: A, 3: B}
        /// gives camera cells at 0 and 3 and empty cells at 1 and 2. Server views pass IsServerView
        /// so that empty cells show no add placeholder.
        /// </summary>
        public void ShowGrid(GridView grid)
        {
            AddMultipictureView((GridType)grid.GridType);

            var cells = _multipictureView.GetCells();
            var cameras = grid.Cameras;
            var cellIndex = 0;
            foreach (var cell in cells)
            {
                if (cameras.ContainsKey(cellIndex))
                {
                    InitializeCameraCell(cameras[cellIndex], cell, grid.IsServerView);
                }
                else
                {
                    InitializeEmptyCell(cell, grid.IsServerView);
                }

                cellIndex++;
            }
        }

        /// <summary>
        /// Only forwards the request; the presenter decides what changes and calls back to redraw
        /// the cells.
        /// </summary>
        public override void OpenChannelInCell(Guid cameraId, int cellIndex)
        {          
            _multipicturePresenter.OnChangeCamera(cellIndex, cameraId);
        }

        /// <summary>
        /// A non-empty serverId must exist in the servers storage, otherwise KeyNotFoundException
        /// is thrown before any intent is sent. It then goes under SenderIdBundleKey; with
        /// Guid.Empty, this view's own server id goes under ServerIdBundleKey instead.
        /// </summary>
        public override void OpenArchiveInFullScreen(Guid serverId, Guid channelId, DateTime timestamp)
        {
            YandexMetricaReporter.ReportEvent("Открыл полноэкранный режим");

            var toPlayActivityIntent = new Intent(Activity, typeof(FullscreenActivity));

            if (serverId != Guid.Empty)
            {
                var curServer = App.AppContainer.Resolve<IServersStorage>().GetServerByServerId(serverId);
                if (curServer == null)
                {
                    throw new KeyNotFoundException();
                }
                
                toPlayActivityIntent.PutExtra(FullscreenActivity.SenderIdBundleKey, serverId.ToString());
            }
            else
            {
                toPlayActivityIntent.PutExtra(FullscreenActivity.ServerIdBundleKey, _server.ServersStorageId.ToString());
            }
            
            toPlayActivityIntent.PutExtra(FullscreenActivity.CameraIdBundleKey, channelId.ToString());
            toPlayActivityIntent.PutExtra(FullscreenActivity.ViewIdBundleKey, _multipicturePresenter.CurrentGrid.ViewId.ToString());
            // ToBinary keeps the DateTime's Kind in a single long, so the receiver can restore it
            // with DateTime.FromBinary.
            toPlayActivityIntent.PutExtra(FullscreenActivity.ArchiveTimestampBundleKey, timestamp.ToBinary());
            // Cameras are stopped before the fullscreen activity starts; OnAppearing restarts them
            // when this view comes back.
            _multipicturePresenter.StopCameras();
            Activity.StartActivity(toPlayActivityIntent);
        }

        /// <summary>
        /// Gesture detectors are rebuilt on every appearance. Cameras restart only when
        /// OnDisappearing ran before, or on the first appearance, because _wasPaused starts true.
        /// </summary>
        public override void OnAppearing()
        {
            ShowStatusBar();
            _multipictureView.ReinitializeGestureDetectors();

            if (_wasPaused)
            {
                _multipicturePresenter.StartCameras();
                _wasPaused = false;
            }

            // Everything below runs only on the first appearance.
            if (_isInitialized)
            {
                return;
            }

            if (_initialView != null)
            {
                ChangeView(_initialView);
            }

            _isInitialized = true;
        }

        /// <summary>
        /// Marks the view as paused so the next OnAppearing restarts the cameras, and writes cached
        /// previews to disk so they can be shown the next time cells are built.
        /// </summary>
        public override void OnDisappearing()
        {
            _wasPaused = true;
            _multipicturePresenter.StopCameras();
            _imageCache.FlushToDiskSafely();
        }

        public override void Dispose()
        {
            ClearResourcesAndRemoveHandlers();
        }

        /// <summary>
        /// This view shows only grid layouts; list views are left to another view type.
        /// </summary>
        public override bool CanDisplayView(GridView view)
        {
            return !view.IsListView;
        }

        public override Xamarin.Forms.View CreateFormsView()
        {
            return this;
        }

        public override void OnScreenOrientationChanged(Android.Content.Res.Orientation orientation)
        {
            _multipicturePresenter.UserChangeScreenOrientation();
        }

        /// <summary>
        /// Two deferrals keep the request: before the first appearance it replaces _initialView;
        /// without a presenter it is kept in _viewNeedLoadByCreation, which OnCreateView or
        /// Initialize loads later.
        /// </summary>
        public override void ChangeView(GridView view, bool isTabbedViewRenderingCompleted = true)
        {
            if (!_isInitialized)
            {
                _initialView = view;
                return;
            }

            if (_multipicturePresenter == null)
            {
                _viewNeedLoadByCreation = view;
                return;
            }

            _multipicturePresenter.ChangeGrid(view.ViewId);
        }

        public override void OpenChannelInFullScreen(Guid channelId)
        {
            StartFullscreenActivity(channelId);
        }

        /// <summary>
        /// Inflates the outer layout and keeps its inner container, which AddMultipictureView fills
        /// with the grid for each grid type.
        /// </summary>
        public override void OnCreateView(LayoutInflater inflater, ViewGroup container)
        {
            var view = inflater.Inflate(Resource.Layout.multipicture_view, container, false);
            _multipictureViewContainer = view.FindViewById<LinearLayout>(Resource.Id.container_favourites);

            container.AddView(view);

            // Without a presenter the grid load is only flagged; Initialize reads the flag and
            // runs ChangeGrid once the presenter exists.
            if (_multipicturePresenter == null)
            {
                _wasViewChangeGridFail = true;
            }
            else
            {
                if (_viewNeedLoadByCreation != null)
                {
                    _multipicturePresenter.ChangeGrid(_viewNeedLoadByCreation.ViewId);
                }
                else
                {
                    _multipicturePresenter.ChangeGrid(_initialView.ViewId);
                }
            }
        }

        /// <summary>
        /// Rebuilds the presenter and the popup handler table. It can run more than once, so the
        /// table is cleared first; Dictionary.Add would throw on a duplicate key. The cell list is
        /// created before the server check, so lookups still work on an empty list when there is no
        /// server.
        /// </summary>
        public void Initialize()
        {
            try
            {
                _cellPopupActions.Clear();

                _camerasCellsList = new List<MultipictureCell>();

                if (_server == null)
                {
                    return;
                }

                var serversStorage = App.AppContainer.Resolve<IServersStorage>();
                var fps = _appSettingsManager.GetVideoSettings().FpsMultipicture;
                _multipicturePresenter = new MultipicturePresenter(this, new MultipictureModel(_server, fps), _server, serversStorage, _imageCache);

                // Replays a grid load that OnCreateView could not do. With no deferred view,
                // Guid.Empty is passed to the presenter.
                if (_wasViewChangeGridFail)
                {
                    if (_viewNeedLoadByCreation != null)
                    {
                        _multipicturePresenter.ChangeGrid(_viewNeedLoadByCreation.ViewId);
                    }
                    else
                    {
                        _multipicturePresenter.ChangeGrid(Guid.Empty);
                    }
                }

                // Keys match the item ids that CreatePopupMenuItems adds, so a menu click is
                // routed to its handler by ItemId.
                _cellPopupActions.Add(ChooseCameraPopupMenuId, OnChoosePopupMenuItemClicked);
                _cellPopupActions.Add(HideCameraPopupMenuId, OnHidePopupMenuItemClicked);
            }
            catch (System.Exception ex)
            {
                AndroidApplicationManager.Log.LogError(ex, "23888a1d-0f5b-4bac-b78b-42c48e0e2fb0", "fail create multipicture native fragment");
            }
        }

        /// <summary>
        /// Removes fullscreen mode so the status bar is visible while the grid is shown.
        /// </summary>
        private void ShowStatusBar()
        {
            var activity = (Activity)Forms.Context;
            activity.Window.ClearFlags(WindowManagerFlags.Fullscreen);
            activity.Window.AddFlags(WindowManagerFlags.ForceNotFullscreen);
        }

        /// <summary>
        /// Unlike OpenArchiveInFullScreen, this always passes this view's own server and adds no
        /// archive timestamp.
        /// </summary>
        private void StartFullscreenActivity(Guid cameraId)
        {
            YandexMetricaReporter.ReportEvent("Открыл полноэкранный режим");

            var toPlayActivityIntent = new Intent(Activity, typeof(FullscreenActivity));
            toPlayActivityIntent.PutExtra(FullscreenActivity.ServerIdBundleKey, _server.ServersStorageId.ToString());
            toPlayActivityIntent.PutExtra(FullscreenActivity.CameraIdBundleKey, cameraId.ToString());
            toPlayActivityIntent.PutExtra(FullscreenActivity.ViewIdBundleKey, _multipicturePresenter.CurrentGrid.ViewId.ToString());
            _multipicturePresenter.StopCameras();
            Activity.StartActivity(toPlayActivityIntent);
        }

        /// <summary>
        /// Removes the previous grid view and its handlers before inflating a new one, so no event
        /// is handled twice and old cells don't stay in the container. Dragging is turned off for
        /// server views. The cell list is cleared because its entries belong to the old view;
        /// ShowGrid adds the new cells next.
        /// </summary>
        private void AddMultipictureView(GridType gridType)
        {
            ClearResourcesAndRemoveHandlers();

            // The inflated view must be a MultipictureView; otherwise the as-cast yields null and
            // the method returns with nothing added to the container.
            _multipictureView = LayoutInflater.FromContext(Activity)?.Inflate(GetLayoutResourceForGrid(gridType), _multipictureViewContainer, false) as MultipictureView;
            if (_multipictureView == null)
            {
                return;
            }

            _multipictureView.IsDraggingEnabled = !_multipicturePresenter.CurrentGrid.IsServerView;
            _multipictureView.CellTapped += OnCellTapped;
            _multipictureView.CellLongPressed += OnCellLongPressed;
            _multipictureView.CellsSwapped += OnCellsSwapped;
            _multipictureView.LayoutParameters = new ViewGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            _multipictureView.ReinitializeGestureDetectors();

            _multipictureViewContainer.AddView(_multipictureView);

            _camerasCellsList.Clear();
        }

        /// <summary>
        /// Only passes the two cell indexes on; the presenter rearranges cameras and redraws the
        /// cells.
        /// </summary>
        private void OnCellsSwapped(object sender, CellsSwappedEventArgs cellsSwappedEventArgs)
        {
            var firstCellIndex = cellsSwappedEventArgs.FirstCellIndex;
            var secondCellIndex = cellsSwappedEventArgs.SecondCellIndex;
            _multipicturePresenter.OnCellsSwapped(firstCellIndex, secondCellIndex);
        }

        /// <summary>
        /// Tapping an empty cell opens camera selection for that position; tapping a bound cell
        /// opens that camera in fullscreen.
        /// </summary>
        private void OnCellTapped(object sender, EventArgs args)
        {
            var cell = sender as MultipictureCell;
            if (cell == null)
            {
                return;
            }

            var cameraId = cell.CameraId;
            if (cameraId == Guid.Empty)
            {
                OnChoosePopupMenuItemClicked(cell.Position);
                return;
            }

            StartFullscreenActivity(cameraId);
        }

        /// <summary>
        /// A long press on a bound cell shows its change/hide menu; on an empty cell it goes
        /// straight to camera selection.
        /// </summary>
        private void OnCellLongPressed(object sender, EventArgs args)
        {
            var cell = sender as MultipictureCell;
            if (cell == null)
            {
                return;
            }

            if(cell.CameraId != Guid.Empty)
            {
                ShowPopup(cell);
                return;
            }

            OnChoosePopupMenuItemClicked(cell.Position);
        }

        /// <summary>
        /// An id the presenter doesn't know falls back to an empty cell. A cached preview image is
        /// shown at once; without one the cell shows its loading state until frames arrive. Cache
        /// errors are logged, and the cell stays registered with its title and id.
        /// </summary>
        private void InitializeCameraCell(Guid cameraId, MultipictureCell cell, bool isCellReadOnly)
        {
            var camera = _multipicturePresenter.GetCameraByIdOrNull(cameraId);
            if (camera == null)
            {
                InitializeEmptyCell(cell, isCellReadOnly);
                return;
            }

            cell.Title.Text = camera.Name;
            cell.CameraId = cameraId;
            _camerasCellsList.Add(cell);

            try
            {
                var previewImage = _imageCache.Get(camera.CameraId.ToString())?.GetImage();
                if (previewImage == null)
                {
                    cell.SetState(PlayerState.Loading);
                }
                else
                {
                    cell.ShowPreview(previewImage);
                }
            }
            catch (System.Exception ex)
            {
                AndroidApplicationManager.Log.LogError(ex, 
                    "DCD20D0E-8E2C-4BF2-9B1A-FBEC025813A4", "error while getting previews from cache");
            }
        }

        /// <summary>
        /// Read-only (server view) cells keep their existing title and get no add placeholder;
        /// editable empty cells get a blank title and the placeholder.
        /// </summary>
        private void InitializeEmptyCell(MultipictureCell cell, bool isCellReadOnly)
        {
            cell.SetState(PlayerState.Empty);

            if (!isCellReadOnly)
            {
                cell.Title.Text = string.Empty;    
            }

            cell.CameraId = Guid.Empty;
            cell.ToggleAddCameraPlaceHolder(!isCellReadOnly);
            _camerasCellsList.Add(cell);
        }

        /// <summary>
        /// The frame is decoded once per cell, sized to that cell's width and height, so a camera
        /// shown in cells of different sizes gets a bitmap for each. Cells are looked up before the
        /// work is posted to the UI thread.
        /// </summary>
        private void ShowFrameInternal(Guid cellId, RawFrame frame, bool isPreview = false)
        {
            if (!TryGetCellForCameraId(cellId, out var cells))
            {
                return;
            }

            Activity.RunOnUiThread(() =>
            {
                foreach (var cell in cells)
                {
                    // The using block disposes each bitmap right after the cell's ShowPreview or
                    // ShowFrame call returns.
                    using (var bitmap = BitmapHelper.DecodeBitmapFromArray(frame.Data, cell.Width, cell.Height))
                    {
                        if (isPreview)
                        {
                            cell.ShowPreview(bitmap);
                            continue;
                        }

                        cell.ShowFrame(bitmap);
                    }
                }
            });
        }

        /// <summary>
        /// Returns all cells bound to the id. With Guid.Empty this matches every empty cell in the
        /// grid.
        /// </summary>
        private bool TryGetCellForCameraId(Guid cameraId, out List<MultipictureCell> cells)
        {
            cells = _camerasCellsList.Where(multipictureCell => multipictureCell.CameraId == cameraId).ToList();

            return cells.Any();
        }

        private void SetStateForCell(Guid cellId, PlayerState state)
        {
            if (!TryGetCellForCameraId(cellId, out var cells))
            {
                return;
            }

            Activity.RunOnUiThread(() =>
            {
                foreach (var cell in cells)
                {
                    cell.SetState(state);
                }
            });
        }

        /// <summary>
        /// Maps each grid type to its layout resource; any other type gives 0.
        /// </summary>
        private int GetLayoutResourceForGrid(GridType grid)
        {
            switch (grid)
            {
                case GridType.G1X1: return Resource.Layout.grid_multipicture_1x1;
                case GridType.G2X2: return Resource.Layout.grid_multipicture_2x2;
                case GridType.G3X3: return Resource.Layout.grid_multipicture_3x3;
                case GridType.G5X1: return Resource.Layout.grid_multipicture_5x1;
                case GridType.G5: return Resource.Layout.grid_multipicture_5;
                case GridType.G4X4: return Resource.Layout.grid_multipicture_4x4;
                case GridType.G6X6: return Resource.Layout.grid_multipicture_6x6;
                case GridType.G8X8: return Resource.Layout.grid_multipicture_8x8;
            }

            return 0;
        }

        /// <summary>
        /// Server views get no menu. The position is captured now, so the clicked item acts on the
        /// position the cell had when the menu opened, even if cells are swapped later.
        /// </summary>
        private void ShowPopup(MultipictureCell anchorCell)
        {
            if (_multipicturePresenter.CurrentGrid.IsServerView)
            {
                return;
            }

            var cameraId = anchorCell.CameraId;
            var cameraPosition = anchorCell.Position;

            var wrapper = new ContextThemeWrapper(anchorCell.Context, Resource.Style.AppTheme_PopupMenuOverlapAnchor);
            var popup = new PopupMenu(wrapper, anchorCell, (int)GravityFlags.End);

            // The empty flag only changes which items are added; long presses reach this method
            // only for bound cells.
            CreatePopupMenuItems(popup, cameraId == Guid.Empty);

            popup.MenuItemClick += (sender, args) =>
            {
                if (_cellPopupActions.TryGetValue(args.Item.ItemId, out var handler))
                {
                    handler.Invoke(cameraPosition);
                }
            };

            popup.Show();
        }

        /// <summary>
        /// Menu.Add takes group, item id, order and title; both items share group
        /// ChooseCameraPopupMenuId, and their item ids are the keys in _cellPopupActions.
        /// </summary>
        private void CreatePopupMenuItems(PopupMenu menu, bool isCellEmpty)
        {
            if (!isCellEmpty)
            {
                menu.Menu.Add(ChooseCameraPopupMenuId, ChooseCameraPopupMenuId, 0, LocalizationResource.ChangeCamera);
                menu.Menu.Add(ChooseCameraPopupMenuId, HideCameraPopupMenuId, 1, LocalizationResource.HideCamera);
            }
            else
            {
                menu.Menu.Add(ChooseCameraPopupMenuId, ChooseCameraPopupMenuId, 0, LocalizationResource.ChooseCamera);
            }
        }

        /// <summary>
        /// Hiding is done by binding Guid.Empty to the position, which the presenter treats like
        /// any other camera change.
        /// </summary>
        private void OnHidePopupMenuItemClicked(int cellPosition)
        {
            _multipicturePresenter.OnChangeCamera(cellPosition, Guid.Empty);
        }

        /// <summary>
        /// Server views are read-only. The cell lookup must succeed, because its CameraId is read
        /// without a null check.
        /// </summary>
        private void OnChoosePopupMenuItemClicked(int cellPosition)
        {
            if (_multipicturePresenter.CurrentGrid.IsServerView)
            {
                return;
            }

            var cellCamera = _camerasCellsList.Find(c => c.Position == cellPosition);
            // The event is raised with a null sender and the cell's current camera id, which is
            // Guid.Empty for an empty cell.
            ChangeCameraForPositionRequested?.Invoke(null, (cellPosition, cellCamera.CameraId));
        }

        /// <summary>
        /// Cancels the running decode task, whose wrapper may already be disposed, then unhooks the
        /// grid view's events and removes it from the container. Without a grid view only the task
        /// is cancelled.
        /// </summary>
        private void ClearResourcesAndRemoveHandlers()
        {
            try
            {
                _decodeTask?.Cancel(true);
            }
            catch (ObjectDisposedException)
            {
                
            }
            
            if (_multipictureView == null)
            {
                return;
            }

            _multipictureView.ClearCells();
            _multipictureView.CellTapped -= OnCellTapped;
            _multipictureView.CellLongPressed -= OnCellLongPressed;
            _multipictureView.CellsSwapped -= OnCellsSwapped;
            _multipictureViewContainer?.RemoveView(_multipictureView);
        }

        /// <summary>
        /// Figures are in whole MiB, truncated by integer division. For example, with total 200,
        /// free 50 and max 256, used is 150 and the headroom is 106, so false; with used 190 the
        /// headroom is 66, which is under 80, so true.
        /// </summary>
        private bool IsNeedCollectObjects()
        {
            var runtime = Runtime.GetRuntime();
            var total = runtime.TotalMemory();
            var free = runtime.FreeMemory();
            var used = (total - free) / 1024 / 1024;
            var max = runtime.MaxMemory() / 1024 / 1024;

            return max - used < 80;
        }

        /// <summary>
        /// Fields are set before Initialize because it reads _server and _imageCache to build the
        /// presenter.
        /// </summary>
        public GridMultipictureNativeView(ImageCache<Bitmap> imageCache, IServer server, GridView initialView)
        {
            _initialView = initialView;
            _imageCache = imageCache;
            _server = server;
            Initialize();
        }

        /// <summary>
        /// Used both as the shared menu group id and as the item id of the choose or change camera
        /// entry.
        /// </summary>
        private const int ChooseCameraPopupMenuId = 0;
        private const int HideCameraPopupMenuId = 1;

        private readonly ImageCache<Bitmap> _imageCache;
        private readonly IServer _server;
        private readonly AppSettingsManager _appSettingsManager = new AppSettingsManager();
        /// <summary>
        /// Maps a popup item id to a handler that takes the cell position; it is filled by
        /// Initialize.
        /// </summary>
        private readonly Dictionary<int, Action<int>> _cellPopupActions = new Dictionary<int, Action<int>>();
        /// <summary>
        /// Cells of the current grid in binding order; several may share a camera id, and empty
        /// cells carry Guid.Empty.
        /// </summary>
        private List<MultipictureCell> _camerasCellsList;
        /// <summary>
        /// The one decode task allowed at a time; ShowFrames replaces it only after it has
        /// finished.
        /// </summary>
        private MultipictureDecodeBitmapAsyncTask _decodeTask;
        private GridView _initialView;
        private bool _isInitialized;
        /// <summary>
        /// Starts at construction time, so the first forced collection can come only after the
        /// interval has passed.
        /// </summary>
        private int _lastTickCountWhenObjectsWasCollected = System.Environment.TickCount;
        private MultipicturePresenter _multipicturePresenter;
        private MultipictureView _multipictureView;
        private LinearLayout _multipictureViewContainer;
        /// <summary>
        /// A grid requested while no presenter existed; it is loaded once OnCreateView or
        /// Initialize can reach the presenter.
        /// </summary>
        private GridView _viewNeedLoadByCreation;
        private bool _wasViewChangeGridFail;
        /// <summary>
        /// Starts true so that the first OnAppearing also starts the cameras.
        /// </summary>
        private bool _wasPaused = true;
    }
}

/*
 * Android view that shows the cameras of one grid as cells in a scrolling RecyclerView, fed by an
 * AndroidScrollableMultipicturePresenter. OnCreateView inflates the layout, and
 * ReinitializeFragment builds the presenter, then an adapter sized to the presenter's camera
 * count, then a grid layout manager. The first layout change reports the visible cell range and
 * starts frames, and each time scrolling comes to rest the range is reported again. The presenter
 * calls back into ShowBitmap and SetCellState, which post to the main thread and find the cell
 * holder by position. Frame receiving stops on disappearing, before fullscreen, and on grid
 * reload, and restarts on appearing once the list has been laid out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Core.Helpers;
using Core.Helpers.Cache;
using Core.Helpers.Helpers;
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.ScrollableMultipicture;
using Core.Helpers.SharedLogic;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using DryIoc;
using Brirarel.Cache;
using Brirarel.Controllers;
using Brirarel.NativeUICompatibility.Android;
using Brirarel.UIControls.Adapters;
using Brirarel.UIControls.ViewHolders;
using Brirarel.Util;
using Brirarel.Presenters;
using Core.Helpers.Localization;
using Brirarel.Util.Extensions;
using Xamarin.Essentials;

namespace Brirarel.Fragments
{
    internal class ScrollableMultipictureNativeView : BaseMultipictureNativeView, IScrollableMultipictureView<Bitmap>
    {
        /// <summary>
        /// Popup item ids double as keys into _cellPopupActions, so the menu click handler can
        /// dispatch by id.
        /// </summary>
        private const int ChooseCameraPopupMenuId = 0;
        private const int HideCameraPopupMenuId = 1;
        /// <summary>
        /// Subtracted, converted to pixels, from the screen height in GetRecyclerViewSize.
        /// </summary>
        private const int ToolbarSizeInDp = 80;

        private readonly CellSizeCalculator _cellSizeCalculator;
        private readonly ImageCache<Bitmap> _imageCache;
        private readonly ScrollableMultipictureLayout _scrollableMultipictureLayout;
        /// <summary>
        /// Maps a popup item id to a handler that gets the cell position and camera id captured at
        /// long-press time.
        /// </summary>
        private readonly Dictionary<int, Action<int, Guid>> _cellPopupActions = new Dictionary<int, Action<int, Guid>>();
        private readonly IServer _server;

        private ScollableMultipictureAdapter _adapter;
        private RecyclerView _camerasRecyclerView;
        private GridView _currentGrid;
        private RecyclerView _gridsList;
        private DrawerLayout _gridsSelectionPanel;
        /// <summary>
        /// Set on the first OnAppearing; before that, ChangeView only stores the grid.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Set by the first layout change after (re)initialization and cleared by ReloadGrid. It
        /// gates StartReceivingFrames in OnAppearing and stops later layout changes from
        /// re-reporting the visible range.
        /// </summary>
        private bool _isRecyclerViewInitialized;
        private GridLayoutManager _layoutManager;
        private AndroidScrollableMultipicturePresenter _presenter;
        private CustomScrollListener _scrollListener;
        private PowerManager.WakeLock _wakeLock;

        public ScrollableMultipictureNativeView(ImageCache<Bitmap> imageCache, IServer server, GridView currentView)
        {
            _imageCache = imageCache;
            _server = server;
            _currentGrid = currentView;

            // TV and tablet idioms share the tablet layout, which sets both the column counts and
            // the cell size calculation.
            var isTablet = DeviceInfo.Idiom == DeviceIdiom.TV || DeviceInfo.Idiom == DeviceIdiom.Tablet;
            _scrollableMultipictureLayout = new ScrollableMultipictureLayout(isTablet);
            _cellSizeCalculator = new CellSizeCalculator(_scrollableMultipictureLayout);

            _cellPopupActions.Add(ChooseCameraPopupMenuId, OnChoosePopupMenuItemClicked);
            _cellPopupActions.Add(HideCameraPopupMenuId, OnHidePopupMenuItemClicked);
        }

        /// <summary>
        /// Raised by the "change camera" popup item with the cell position and camera id; with no
        /// subscribers nothing happens.
        /// </summary>
        public override event EventHandler<(int, Guid)> ChangeCameraForPositionRequested;

        /// <summary>
        /// Runs on the main thread because it touches views. The holder is found by layout
        /// position, so a cell that is not laid out (scrolled away or recycled) yields null and the
        /// bitmap is dropped. Errors are logged, not rethrown.
        /// </summary>
        public void ShowBitmap(Bitmap bitmap, int cameraIndex)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var cameraView = _camerasRecyclerView.FindViewHolderForLayoutPosition(cameraIndex)
                        as ScrollableMultipictureCellViewHolder;

                    cameraView?.ShowImage(bitmap);
                }
                catch (Exception error)
                {
                    Manager.AndroidApplicationManager.Log.LogError(error, 
                        "D9A012F7-BDA4-405E-B362-D50A51F6B02C", "Failed to show bitmap");
                }
            });
        }

        /// <summary>
        /// Same main-thread lookup as ShowBitmap; a cell with no bound holder keeps its old state.
        /// </summary>
        public void SetCellState(PlayerState cellState, int cameraIndex)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var cameraView = _camerasRecyclerView.FindViewHolderForLayoutPosition(cameraIndex)
                        as ScrollableMultipictureCellViewHolder;

                    cameraView?.SetCellState(cellState);
                }
                catch (Exception error)
                {
                    Manager.AndroidApplicationManager.Log.LogError(error, 
                        "F0CB7BB2-C829-4F3C-BD92-99EF8637F85F", "Failed to initialize cell");
                }
            });
        }

        /// <summary>
        /// Runs on the caller's thread without posting to the main thread, and returns Size.Empty
        /// when no holder is bound at that position.
        /// </summary>
        public Size GetCellSize(int cellIndex)
        {
            var cameraView = _camerasRecyclerView
                .FindViewHolderForLayoutPosition(cellIndex) as ScrollableMultipictureCellViewHolder;
            return cameraView?.Size ?? Size.Empty;
        }

        /// <summary>
        /// Stops frames before leaving for FullscreenActivity, passing the server storage id,
        /// camera id and grid view id as strings.
        /// </summary>
        public void ShowFullscreenView(Guid cameraId, Common.Helpers.VideoModeTypes mode,
            Dictionary<Guid, Common.Helpers.RawFrame> previews, GridView grid)
        {
            var intent = new Android.Content.Intent(MainActivity.Instance, typeof(FullscreenActivity));
            _presenter.StopReceivingFrames();

            intent.PutExtra(FullscreenActivity.ServerIdBundleKey, _server.ServersStorageId.ToString());
            intent.PutExtra(FullscreenActivity.CameraIdBundleKey, cameraId.ToString());
            intent.PutExtra(FullscreenActivity.ViewIdBundleKey, grid.ViewId.ToString());
            MainActivity.Instance.StartActivity(intent);
        }

        public void ReloadCell(int cellIndex)
        {
            // Rebinds only that position through the adapter.
            _adapter.NotifyItemChanged(cellIndex);
        }

        /// <summary>
        /// Clearing the flag makes the next layout change report the range and start frames again.
        /// Handlers are detached from the old adapter before ReinitializeFragment replaces the
        /// presenter and adapter.
        /// </summary>
        public void ReloadGrid()
        {
            _isRecyclerViewInitialized = false;
            _presenter.StopReceivingFrames();
            _adapter.CellAppeared -= OnCellAppeared;
            _adapter.CellClicked -= OnCellClicked;
            _adapter.CellLongClicked -= OnCellLongClicked;
            ReinitializeFragment();
        }

        public override bool CanDisplayView(GridView view)
        {
            return false;
        }

        public override Xamarin.Forms.View CreateFormsView()
        {
            return this;
        }

        /// <summary>
        /// Before the first OnAppearing this only records the grid, and OnAppearing replays it
        /// later. Afterwards the presenter switches by ViewId, and a null presenter ignores the
        /// call.
        /// </summary>
        public override void ChangeView(GridView view, bool isTabbedViewRenderingCompleted = true)
        {
            if (!_isInitialized)
            {
                _currentGrid = view;
                return;
            }

            _presenter?.ChangeGrid(view.ViewId);
        }

        public override void OpenChannelInFullScreen(Guid channelId)
        {
            StartFullscreenActivity(channelId);
        }

        public override void OpenChannelInCell(Guid cameraId, int cellIndex)
        {
            _presenter.ChangeCamera(cellIndex, cameraId);
        }

        /// <summary>
        /// A non-empty serverId must resolve in the servers storage, or KeyNotFoundException is
        /// thrown, and it travels under SenderIdBundleKey. An empty one falls back to the current
        /// server's storage id under ServerIdBundleKey. ToBinary keeps the timestamp's Kind for the
        /// receiver.
        /// </summary>
        public override void OpenArchiveInFullScreen(Guid serverId, Guid channelId, DateTime timestamp)
        {
            YandexMetricaReporter.ReportEvent("Открыл полноэкранный режим");

            var intent = new Android.Content.Intent(MainActivity.Instance, typeof(FullscreenActivity));
            if (serverId != Guid.Empty)
            {
                var serversStorage = App.AppContainer.Resolve<IServersStorage>();
                if (serversStorage.GetServerByServerId(serverId, true) == null)
                {
                    throw new KeyNotFoundException();
                }

                intent.PutExtra(FullscreenActivity.SenderIdBundleKey, serverId.ToString());
            }
            else
            {
                intent.PutExtra(FullscreenActivity.ServerIdBundleKey, _server.ServersStorageId.ToString());
            }

            intent.PutExtra(FullscreenActivity.CameraIdBundleKey, channelId.ToString());
            intent.PutExtra(FullscreenActivity.ViewIdBundleKey, _currentGrid.ViewId.ToString());
            intent.PutExtra(FullscreenActivity.ArchiveTimestampBundleKey, timestamp.ToBinary());
            _presenter.StopReceivingFrames();
            MainActivity.Instance.StartActivity(intent);
        }

        /// <summary>
        /// Restarts frames only if the list was already laid out; otherwise the layout-change
        /// handler starts them. The first call also applies a grid stored by an early ChangeView,
        /// which now reaches the presenter because _isInitialized is true.
        /// </summary>
        public override void OnAppearing()
        {
            if (_isRecyclerViewInitialized)
            {
                _presenter.StartReceivingFrames();
            }

            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;

            if (_currentGrid != null)
            {
                ChangeView(_currentGrid);
            }
        }

        public override void OnDisappearing()
        {
            _presenter.StopReceivingFrames();
        }

        /// <summary>
        /// Only detaches the scroll handler.
        /// </summary>
        public override void Dispose()
        {
            DisposeScrollListener();
        }

        /// <summary>
        /// The views must be found before ReinitializeFragment, which sets the layout manager and
        /// adapter on _camerasRecyclerView. A transparent scrim keeps the grid panel from dimming
        /// the cameras. Any earlier scroll listener is detached before a new one is made, and the
        /// LayoutChange subscription supplies the first visible range.
        /// </summary>
        public override void OnCreateView(LayoutInflater inflater, ViewGroup container)
        {
            var view = inflater.Inflate(Resource.Layout.scrollable_multipicture_layout, container, false);
            _gridsList = view.FindViewById<RecyclerView>(Resource.Id.grids_list);
            _camerasRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.scrollable_multipicture_cameras_recycler);
            _gridsSelectionPanel = view.FindViewById<DrawerLayout>(Resource.Id.grids_selection_panel);
            _gridsSelectionPanel.SetScrimColor((int)Color.Transparent);

            container.AddView(view);
            ReinitializeFragment();
            DisposeScrollListener();
            _scrollListener = new CustomScrollListener();
            _scrollListener.ScrollStateChanged += OnScrollStateChanged;
            _camerasRecyclerView.LayoutChange += OnGridRecyclerViewInitialized;
            _camerasRecyclerView.AddOnScrollListener(_scrollListener);

            var gridsLayoutManager = new LinearLayoutManager(MainActivity.Instance);
            _gridsList.SetLayoutManager(gridsLayoutManager);

            ShowRatingReviewIfNeeded();
            
            YandexMetricaReporter.ReportEvent("Открыл скроллящуюся мультикартинку");
        }

        /// <summary>
        /// Replacing _layoutManager also updates the instance the scroll and layout handlers query.
        /// NotifyDataSetChanged rebinds every cell with the new view size.
        /// </summary>
        public override void OnScreenOrientationChanged(Orientation orientation)
        {
            var columns = GetNumberOfColumns(orientation);

            _layoutManager = new GridLayoutManager(MainActivity.Instance, columns);
            _camerasRecyclerView.SetLayoutManager(_layoutManager);
            _adapter.ViewSize = GetRecyclerViewSize();
            _adapter.NotifyDataSetChanged();
        }

        public void SetTitle(string title, bool isServerView)
        {
        }

        private void OnCellLongClicked(object sender, EventArgs e)
        {
            // Long press applies only to cell views, and is ignored entirely for server views.
            if (!(sender is View cameraView))
            {
                return;
            }

            if (_currentGrid.IsServerView)
            {
                return;
            }

            // The cell at adapter position N is matched to the N-th value of the presenter's
            // camera map in its enumeration order.
            var camerasInGrid = _presenter.GetCamerasWithPositionsOfCurrentView().Values.ToList();
            var cameraPosition = _camerasRecyclerView.GetChildAdapterPosition(cameraView);
            // NoPosition means the view is no longer bound to an adapter item.
            if (cameraPosition == RecyclerView.NoPosition)
            {
                return;
            }

            var showFunction = camerasInGrid.ElementAt(cameraPosition);
            var cameraId = showFunction.CameraId;

            var popupMenu = new PopupMenu(new ContextThemeWrapper(cameraView.Context, Resource.Style.OverflowMenu),
                cameraView, (int)GravityFlags.End);
            popupMenu.Menu.Add(0, ChooseCameraPopupMenuId, 0, LocalizationResource.ChangeCamera);
            // "Hide" is offered only when more than one camera remains, so the grid never loses
            // its last camera. For example, with 3 cameras a long press on position 1 shows both
            // items, and choosing Hide calls RemoveCamera(1).
            if (camerasInGrid.Count > 1)
            {
                popupMenu.Menu.Add(0, HideCameraPopupMenuId, 1, LocalizationResource.HideCamera);
            }

            popupMenu.MenuItemClick += (menuSender, args) =>
            {
                // Item ids with no registered action are ignored.
                if (!_cellPopupActions.TryGetValue(args.Item.ItemId, out var action))
                {
                    return;
                }

                action(cameraPosition, cameraId);
            };
            popupMenu.Show();
        }

        /// <summary>
        /// Only the position is needed; the presenter removes by index.
        /// </summary>
        private void OnHidePopupMenuItemClicked(int channelPosition, Guid channelI)
        {
            _presenter.RemoveCamera(channelPosition);
        }

        private void OnChoosePopupMenuItemClicked(int channelPosition, Guid channelId)
        {
            ChangeCameraForPositionRequested?.Invoke(this, (channelPosition, channelId));
        }

        /// <summary>
        /// Lets the presenter bind its state to the cell view model the adapter has just shown at
        /// that index.
        /// </summary>
        private void OnCellAppeared(object sender, MultipictureCellAppearEventArgs<Bitmap> multipictureCellAppearEventArgs)
        {
            var cellViewModel = multipictureCellAppearEventArgs.ScrollableMultipictureCell;
            var cellIndex = multipictureCellAppearEventArgs.Index;
            _presenter.InitializeCell(cellViewModel, cellIndex);
        }

        /// <summary>
        /// The visible range is read on every layout change, but it is acted on only on the first
        /// one after init or reload: the presenter learns which cells are on screen, then starts
        /// frames.
        /// </summary>
        private void OnGridRecyclerViewInitialized(object sender, View.LayoutChangeEventArgs args)
        {
            var firstVisibleItemIndex = _layoutManager.FindFirstVisibleItemPosition();
            var lastVisibleItemIndex = _layoutManager.FindLastVisibleItemPosition();

            if (_isRecyclerViewInitialized)
            {
                return;
            }

            _isRecyclerViewInitialized = true;

            _presenter.UpdateVisibleItemsInterval(firstVisibleItemIndex, lastVisibleItemIndex);

            _presenter.StartReceivingFrames();
        }

        /// <summary>
        /// Builds the frame pipeline. Cell size, computed from the display size in dp, sizes the
        /// bitmaps the factory makes. The frame receiver reports back to this view, and the
        /// presenter throttles to the FpsMultipicture setting.
        /// </summary>
        private AndroidScrollableMultipicturePresenter CreatePresenter(IServer server)
        {
            var displaySize = MainActivity.Instance.GetDisplaySizeInDp();
            var cellSize = _cellSizeCalculator.Calculate(displaySize);
            var imageFactory = new AndroidBitmapFactory(new ImageDataWithoutHeaderPreparer(), cellSize);
            var videoSettings = new Core.Helpers.Settings.AppSettingsManager().GetVideoSettings();
            var targetFps = videoSettings.FpsMultipicture;
            var logger = Manager.AndroidApplicationManager.Log;
            var rawFrameProviderFactory = new AndroidRawFrameProviderFactory();
            var frameReceiver = new IdlingStateFrameReceiver<Bitmap>(logger, this, rawFrameProviderFactory, imageFactory);
            var presenter = new AndroidScrollableMultipicturePresenter(frameReceiver, this, _imageCache, server,
                _currentGrid.ViewId, logger, targetFps);
            return presenter;
        }

        private void OnCellClicked(object sender, EventArgs eventArgs)
        {
            if (!(sender is View cameraView))
            {
                return;
            }

            YandexMetricaReporter.ReportEvent("Открыл полноэкранный режим");

            // Converts the tapped view to its adapter position for the presenter.
            var cameraPosition = _camerasRecyclerView.GetChildAdapterPosition(cameraView);
            _presenter.NavigateToFullscreen(cameraPosition);
        }

        /// <summary>
        /// Column counts come from the tablet or phone layout chosen in the constructor.
        /// </summary>
        private int GetNumberOfColumns(Orientation orientation)
        {
            return orientation == Orientation.Landscape
                ? _scrollableMultipictureLayout.ColumnsInLandscape
                : _scrollableMultipictureLayout.ColumnsInPortrait;
        }

        /// <summary>
        /// Full screen width, height minus the toolbar. For example, 1080x1920 px at density 2.625
        /// gives a toolbar of 80 × 2.625 = 210 px, so the size is 1080x1710; the cast truncates
        /// fractions.
        /// </summary>
        private Size GetRecyclerViewSize()
        {
            var screenSize = MainActivity.Instance.GetDisplaySize();
            var screenDensity = MainActivity.Instance.GetDisplayDensity();

            var toolbarSizeInPx = ToolbarSizeInDp * screenDensity;
            var recyclerViewHeight = (int)(screenSize.Height - toolbarSizeInPx);
            return new Size(screenSize.Width, recyclerViewHeight);
        }

        private void ReinitializeFragment()
        {
            // With no server, nothing is built and _presenter and _adapter stay as they were (null
            // on first use).
            if (_server == null)
            {
                return;
            }
            
            // The presenter comes first because the adapter is sized from its CamerasCount.
            _presenter = CreatePresenter(_server);

            var orientation = MainActivity.Instance.Resources.Configuration.Orientation;
            var columns = GetNumberOfColumns(orientation);

            _adapter = new ScollableMultipictureAdapter(_presenter.CamerasCount, _cellSizeCalculator)
            {
                ViewSize = GetRecyclerViewSize()
            };

            _layoutManager = new GridLayoutManager(MainActivity.Instance, columns);
            _camerasRecyclerView.SetLayoutManager(_layoutManager);
            _camerasRecyclerView.SetAdapter(_adapter);
            // Subscribed after SetAdapter; ReloadGrid detaches these same handlers before calling
            // here again.
            _adapter.CellAppeared += OnCellAppeared;
            _adapter.CellClicked += OnCellClicked;
            _adapter.CellLongClicked += OnCellLongClicked;
        }

        /// <summary>
        /// Errors are only logged, so a failure in the rating prompt does not break view creation.
        /// </summary>
        private void ShowRatingReviewIfNeeded()
        {
            try
            {
                var ratingReviewInteractor = new RatingReviewInteractor(MainActivity.Instance);
                ratingReviewInteractor.ShowRatingReviewControllerIfNeeded();
            }
            catch (Exception error)
            {
                Manager.AndroidApplicationManager.Log.LogError(error, 
                    "7c7fb181-70f6-4ea3-9918-895bf1eda458", "Ошибка модуля вычисления показа оценки приложения");
            }
        }

        /// <summary>
        /// Like ShowFullscreenView, but without an archive timestamp, starting the activity through
        /// this view's Activity.
        /// </summary>
        private void StartFullscreenActivity(Guid cameraId)
        {
            YandexMetricaReporter.ReportEvent("Открыл полноэкранный режим");

            var intent = new Android.Content.Intent(MainActivity.Instance, typeof(FullscreenActivity));
            _presenter.StopReceivingFrames();

            intent.PutExtra(FullscreenActivity.ServerIdBundleKey, _server.ServersStorageId.ToString());
            intent.PutExtra(FullscreenActivity.CameraIdBundleKey, cameraId.ToString());
            intent.PutExtra(FullscreenActivity.ViewIdBundleKey, _currentGrid.ViewId.ToString());
            Activity.StartActivity(intent);
        }

        /// <summary>
        /// Only detaches the handler; the listener itself stays added to the recycler view.
        /// </summary>
        private void DisposeScrollListener()
        {
            if (_scrollListener == null)
            {
                return;
            }

            _scrollListener.ScrollStateChanged -= OnScrollStateChanged;
        }

        private void OnScrollStateChanged(object sender, ScrollStateChangedArgs e)
        {
            // Only a scroll that has come to rest updates the range, so the presenter is not
            // flooded during a fling.
            if (e.NewScrollState != RecyclerView.ScrollStateIdle)
            {
                return;
            }

            var firstVisibleItemIndex = _layoutManager.FindFirstVisibleItemPosition();
            var lastVisibleItemIndex = _layoutManager.FindLastVisibleItemPosition();
           _presenter.UpdateVisibleItemsInterval(firstVisibleItemIndex, lastVisibleItemIndex);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Core.Helpers.GUI.TreesAndSearch;
using Core.Helpers.GUI.Views;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.Storage;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Core.Helpers.GUI.SearchTab
{
    /// <summary>
    /// The search tab: the connected server's channel tree with a search field. A tapped camera
    /// opens in fullscreen, or, while a cell of the monitoring tab waits for a camera, goes into
    /// that cell and the monitoring tab comes back. Cameras of the current view are marked.
    /// </summary>
    public class ChannelSelectorVm : ChannelSearchBaseViewModel, IDestructible
    {
        private const int MonitoringTabIndex = 0;
        private const int SearchTabIndex = 1;

        private readonly IChannelTreeBuilder _channelTreeBuilder;
        private readonly IConnectionServerManager _connectionServerManager;
        private readonly ICurrentViewController _currentViewController;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The cell waiting for a camera, or null.
        /// </summary>
        private int? _cellIndex;

        public ChannelSelectorVm(IChannelTreeBuilder channelTreeBuilder,
            IConnectionServerManager connectionServerManager,
            ICurrentViewController currentViewController,
            IEventAggregator eventAggregator,
            ILogger logger) : base(true, logger)
        {
            _channelTreeBuilder = channelTreeBuilder;
            _connectionServerManager = connectionServerManager;
            _currentViewController = currentViewController;
            _eventAggregator = eventAggregator;

            OpenCameraCommand = new Command(OpenCamera);

            // Unsubscribed in Destroy, like the other tabs.
            _connectionServerManager.ConnectedServerChanged += OnConnectedServerChanged;
            _currentViewController.CurrentViewChanged += OnCurrentViewChanged;
            _eventAggregator.GetEvent<CameraForCellRequestedEvent>().Subscribe(OnCameraForCellRequested);

            BuildTree(Guid.Empty);
        }

        /// <summary>
        /// Tap on a camera of the tree; the parameter is its node.
        /// </summary>
        public ICommand OpenCameraCommand { get; }

        /// <summary>
        /// A cell of the monitoring tab waits for the camera tapped next.
        /// </summary>
        public bool IsChoosingCameraForCell
        {
            get => NotifyPropertyGet(() => IsChoosingCameraForCell);
            private set => NotifyPropertySet(() => IsChoosingCameraForCell, value);
        }

        public void Destroy()
        {
            _connectionServerManager.ConnectedServerChanged -= OnConnectedServerChanged;
            _currentViewController.CurrentViewChanged -= OnCurrentViewChanged;
            _eventAggregator.GetEvent<CameraForCellRequestedEvent>().Unsubscribe(OnCameraForCellRequested);
        }

        /// <summary>
        /// Called when the tab is left: a cell choice not finished by then is dropped, so a later
        /// tap opens the camera in fullscreen again.
        /// </summary>
        public void OnHidden()
        {
            if (!IsChoosingCameraForCell)
            {
                return;
            }

            FinishCellChoice();
        }

        protected override void SelectSearchedItem(object item)
        {
            if (!(item is SearchedItem searchedItem))
            {
                return;
            }

            IsInSearchMode = false;
            SearchText = string.Empty;
            OpenChannel(searchedItem.ChannelOrFolderId);
        }

        private void OpenCamera(object obj)
        {
            if (obj is CheckableChannelsTreeNodeVm node && !node.IsParentNode)
            {
                OpenChannel(node.ChannelId);
            }
        }

        private void OpenChannel(Guid channelId)
        {
            try
            {
                if (_cellIndex == null)
                {
                    _connectionServerManager.OpenCameraInFullScreen(channelId);
                    return;
                }

                var cellIndex = _cellIndex.Value;
                FinishCellChoice();
                _connectionServerManager.OpenCameraInCell(channelId, cellIndex);
                _eventAggregator.GetEvent<SelectedTabChangedEvent>().Publish(MonitoringTabIndex);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "6F3B0D2E-9A41-4C57-8E12-B7D4C0A9E583", "Couldn't open camera from channels tree");
            }
        }

        /// <summary>
        /// The tree is rebuilt with the cell's camera selected and focused, then the search tab is
        /// shown.
        /// </summary>
        private void OnCameraForCellRequested((int cellIndex, Guid prevCameraId) request)
        {
            try
            {
                _cellIndex = request.cellIndex;
                IsChoosingCameraForCell = true;
                IsInSearchMode = false;
                SearchText = string.Empty;
                BuildTree(request.prevCameraId);

                var selectedNode = AllChannels
                    .OfType<CheckableChannelsTreeNodeVm>()
                    .FirstOrDefault(node => node.IsSelected);
                selectedNode?.Focus();

                _eventAggregator.GetEvent<SelectedTabChangedEvent>().Publish(SearchTabIndex);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "C1E85A37-2D64-4B0F-93AE-58F1D6B7E024", "Couldn't start choosing camera for cell");
            }
        }

        private void FinishCellChoice()
        {
            _cellIndex = null;
            IsChoosingCameraForCell = false;

            foreach (var node in AllChannels.OfType<CheckableChannelsTreeNodeVm>())
            {
                node.IsSelected = false;
            }
        }

        private void OnConnectedServerChanged(object sender, IServer server)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _cellIndex = null;
                IsChoosingCameraForCell = false;
                IsInSearchMode = false;
                SearchText = string.Empty;
                BuildTree(Guid.Empty);
            });
        }

        /// <summary>
        /// Only the marks change; the tree keeps its folders as the user left them.
        /// </summary>
        private void OnCurrentViewChanged(GridView view)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var currentCameras = new HashSet<Guid>(view?.Cameras.Values ?? Enumerable.Empty<Guid>());
                foreach (var node in AllChannels.OfType<CheckableChannelsTreeNodeVm>().Where(node => !node.IsParentNode))
                {
                    node.IsInCurrentView = currentCameras.Contains(node.ChannelId);
                }
            });
        }

        private void BuildTree(Guid selectedCameraId)
        {
            try
            {
                AllChannels = _channelTreeBuilder.BuildChannelsTree(selectedCameraId, GetCurrentCameras(), false);
            }
            catch (Exception e)
            {
                AllChannels = new List<TreeNodeVm>();
                Logger.LogError(e, "0D9B2C61-47E8-4A3F-B5C0-E2A7F8361D94", "Couldn't build channels tree");
            }
        }

        /// <summary>
        /// Empty when no server is connected or it has no view yet.
        /// </summary>
        private List<Guid> GetCurrentCameras()
        {
            if (_connectionServerManager.CurrentServer?.Views.Any() != true)
            {
                return new List<Guid>();
            }

            return _currentViewController.CurrentView.Cameras.Values.ToList();
        }
    }
}

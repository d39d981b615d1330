/*
 * View model for editing a saved view's name, camera set and grid layout. Initialize must run
 * first: it takes the view from the navigation parameters, builds the channel tree on a worker
 * thread and then, on the main thread, restores check states and restores the grid choice. After
 * that, every checkbox change flows through OnCheckedChangesFinished, which keeps
 * _checkedChannelsIds in step with the tree. It then narrows the offered grids to those whose
 * capacity fits the checked count and refreshes the warning and count text. SaveView applies the
 * same limits before writing the view and navigating back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Core.Helpers.GUI.TreesAndSearch;
using Core.Helpers.GUI.Utils;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Views
{
    public class ViewEditorVm : ChannelSearchBaseViewModel, IInitialize
    {
        public const string EditingViewParamName = "EditingView";
        
        private readonly IChannelTreeBuilder _channelTreeBuilder;

        private readonly ILogger _logger;
        private readonly INavigationService _navigationService;
        private readonly IViewsConfigManager _viewsConfigManager;

        /// <summary>
        /// Ids of checked leaf channels; this is the source of truth for counts, grid filtering and
        /// saving. It stays null until Initialize fills it, which is why CheckWarnings guards
        /// against null.
        /// </summary>
        private HashSet<Guid> _checkedChannelsIds;

        public ViewEditorVm(INavigationService navigationService,
            ILogger logger,
            IViewsConfigManager viewsConfigManager,
            IChannelTreeBuilder channelTreeBuilder) : base(false, logger)
        {
            SelectGridCommand = new Command(SelectGrid);
            _navigationService = navigationService;
            _logger = logger;
            _viewsConfigManager = viewsConfigManager;
            _channelTreeBuilder = channelTreeBuilder;
            SaveViewCommand = new Command(SaveView);
        }
        
        public ICommand SelectGridCommand { get; }
        public ICommand SaveViewCommand { get; }

        public string ChannelsCount
        {
            get => NotifyPropertyGet(() => ChannelsCount);
            set => NotifyPropertySet(() => ChannelsCount, value);
        }
        
        public bool IsLoading
        {
            get => NotifyPropertyGet(() => IsLoading);
            set => NotifyPropertySet(() => IsLoading, value);
        }
        
        public ObservableCollection<GridDescriptionVm> SuitableGrids
        {
            get => NotifyPropertyGet(() => SuitableGrids);
            set => NotifyPropertySet(() => SuitableGrids, value);
        }
        
        /// <summary>
        /// Clears the flag on the previous grid before marking the new one, so the previously
        /// chosen grid loses its selection highlight.
        /// </summary>
        public GridDescriptionVm SelectedGrid
        {
            get => NotifyPropertyGet(() => SelectedGrid);
            set
            {
                if (SelectedGrid != null)
                    SelectedGrid.IsSelected = false;

                if (value != null)
                    value.IsSelected = true;

                NotifyPropertySet(() => SelectedGrid, value);
            }
        }

        public ViewVm EditingView
        {
            get => NotifyPropertyGet(() => EditingView);
            private set => NotifyPropertySet(() => EditingView, value);
        }
        
        public bool HasWarning
        {
            get => NotifyPropertyGet(() => HasWarning);
            private set => NotifyPropertySet(() => HasWarning, value);
        }
        
        public string Warning
        {
            get => NotifyPropertyGet(() => Warning);
            private set => NotifyPropertySet(() => Warning, value);
        }
        
        /// <summary>
        /// Backed by an expression on EditingView.ViewName, so EditingView must be set before this
        /// is used. Every change re-runs CheckWarnings, so a blank name shows its warning at once.
        /// </summary>
        public string ViewName
        {
            get => NotifyPropertyGet(() => EditingView.ViewName);
            set
            {
                NotifyPropertySet(() => EditingView.ViewName, value);
                CheckWarnings();
            }
        }

        /// <summary>
        /// The capacity of the last entry in GetAvailableGrids is the upper bound for checked
        /// cameras. An empty grid list would make Last throw.
        /// </summary>
        private int MaxChannelsCount => GridDescription.GetAvailableGrids().Last().Capacity;

        public void Initialize(INavigationParameters parameters)
        {
            EditingView = parameters.GetValue<ViewVm>(EditingViewParamName);
            // This runs before _checkedChannelsIds is assigned, so the CheckWarnings call it
            // triggers sees a null set and only the name check applies.
            ViewName = EditingView.ViewName;
            _checkedChannelsIds = new HashSet<Guid>(EditingView.ChannelsIds);
            // Lists every grid at first, so the view's stored grid type can be found before the
            // channel count is known.
            SuitableGrids = GridDescription.GetAvailableGrids()
                .Select(v => new GridDescriptionVm(v))
                .ToObservableCollection();
            // Remembered and passed to UpdateSuitableGrids after loading, so the saved grid stays
            // selected if it still fits the checked cameras.
            var selectedView = SuitableGrids.FirstOrDefault(grid => grid.GridType == EditingView.GridType);
            IsLoading = true;

            // The tree is built off the UI thread. Its results go through BeginInvokeOnMainThread
            // because they set bound properties. Inside, AllChannels must be assigned before
            // InitChannelsNodes, and check states must be restored before warnings, count and
            // grids are computed.
            Task.Run(() =>
            {
                var channelsTree = _channelTreeBuilder.BuildChannelsTree(true);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    AllChannels = channelsTree;
                    InitChannelsNodes();
                    CheckWarnings();
                    FillChannelsCount();
                    UpdateSuitableGrids(selectedView);
                    IsLoading = false;
                });
            });
        }

        protected override void SelectSearchedItem(object item)
        {
            var searchedItem = (SearchedItem)item;
            if (searchedItem == null)
                return;

            IsInSearchMode = false;
            SearchText = string.Empty;
            if (searchedItem.ChannelOrFolderId != Guid.Empty)
            {
                // Every node in AllChannels is cast to CheckableChannelsTreeNodeVm, so any other
                // node type would throw here. Items with an empty id are not focused.
                var node = (CheckableChannelsTreeNodeVm)AllChannels.FirstOrDefault(a => ((CheckableChannelsTreeNodeVm)a).ChannelId == searchedItem.ChannelOrFolderId);
                node?.Focus();
            }
        }

        private async void SaveView(object obj)
        {
            try
            {
                // Without a selected grid, with too many cameras or without a name, nothing is saved
                // and the screen stays open.
                if (SelectedGrid == null || _checkedChannelsIds.Count > MaxChannelsCount || string.IsNullOrWhiteSpace(ViewName))
                    return;
                
                // The set is copied into a new list, so later edits to _checkedChannelsIds do not
                // change the saved view.
                EditingView.UpdateView(SelectedGrid.GridDescription, _checkedChannelsIds.ToList(), ViewName);
                _viewsConfigManager.SaveView(EditingView.View);

                var props = new Dictionary<string, string>()
                {
                    {"newViewType", EditingView.GridType.ToString()},
                    {"camerasCount", EditingView.ChannelsIds.Count().ToString()},
                };
                SharedLogic.YandexMetricaReporter.ReportEvent("Закончил редактировать вид", props);

                await _navigationService.GoBackAsync();
            }
            catch (Exception e)
            {
                // Save, report or navigation failures are only logged. Because this is async void,
                // an exception would otherwise escape to the UI thread.
                _logger.LogError(e, "676c6925-011d-47e1-8cbb-6ca7021b79fd", "error saving view", false);
            }
        }

        private void InitChannelsNodes()
        {
            // Check states are set before handlers are attached, so change events raised while
            // restoring them never reach OnCheckedChangesFinished.
            foreach (CheckableChannelsTreeNodeVm node in AllChannels)
            {
                node.IsChecked = _checkedChannelsIds.Contains(node.ChannelId);
            }

            foreach (var node in AllChannels)
            {
                node.CheckedChangesFinished += OnCheckedChangesFinished;
            }
        }

        /// <summary>
        /// Example: with 5 checked cameras and grids of capacity 1, 4, 9 and 16, only 9 and 16 are
        /// offered. A previously chosen 4 is then gone, so the first remaining grid (9) is
        /// selected.
        /// </summary>
        private void UpdateSuitableGrids(GridDescriptionVm selectedGrid)
        {
            SuitableGrids = GridDescription.GetAvailableGrids()
                .Where(v => v.Capacity >= _checkedChannelsIds.Count)
                .Select(v => new GridDescriptionVm(v))
                .ToObservableCollection();

            // When no grid fits, SelectedGrid keeps its previous value; SaveView is still blocked
            // by the count check.
            if (!SuitableGrids.Any())
            {
                return;
            }

            if (selectedGrid == null)
            {
                SelectedGrid = SuitableGrids.First();
                return;
            }

            var grid = SuitableGrids.FirstOrDefault(a => a.GridType == selectedGrid.GridType);
            SelectedGrid = grid ?? SuitableGrids.First();
        }

        /// <summary>
        /// The id set is updated first because grid filtering, warnings and the count text all read
        /// it.
        /// </summary>
        private void OnCheckedChangesFinished(object sender, bool? isChecked)
        {
            try
            {
                var channelVm = (CheckableChannelsTreeNodeVm)sender;
                UpdateCheckedChannelsIds(isChecked, channelVm);
                UpdateSuitableGrids(SelectedGrid);
                CheckWarnings();
                FillChannelsCount();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "a34c0447-1885-4348-ad6b-aeaa70a0ccef", "fail change available grids", false);
            }
        }

        private void UpdateCheckedChannelsIds(bool? isChecked, CheckableChannelsTreeNodeVm channelVm)
        {
            // A leaf changes the set one id at a time, and a null state counts as unchecked. A
            // parent toggles a whole subtree, so the set is rebuilt from every checked leaf in
            // AllChannels.
            if (!channelVm.IsParentNode)
            {
                if (isChecked.GetValueOrDefault() && _checkedChannelsIds.Contains(channelVm.ChannelId) == false)
                {
                    _checkedChannelsIds.Add(channelVm.ChannelId);
                    return;
                }

                if (!isChecked.GetValueOrDefault() && _checkedChannelsIds.Contains(channelVm.ChannelId))
                {
                    _checkedChannelsIds.Remove(channelVm.ChannelId);
                    return;
                }
            }
            else
            {
                _checkedChannelsIds = new HashSet<Guid>(AllChannels
                    .Where(a => a.IsChecked == true && a.IsParentNode == false)
                    .Select(a => ((CheckableChannelsTreeNodeVm)a).ChannelId));
            }
        }

        private void FillChannelsCount()
        {
            // Text shown to the user is the localized label followed by the number of checked
            // cameras.
            ChannelsCount = $"{LocalizationResource.SelectionCamerasCount} {_checkedChannelsIds.Count}";
        }

        private void SelectGrid(object obj)
        {
            // Ignores anything other than a GridDescriptionVm, including null.
            var grid = obj as GridDescriptionVm;
            if (grid == null)
                return;

            SelectedGrid = grid;
        }
        
        private void CheckWarnings()
        {
            // Warning is reset first. Later checks overwrite earlier ones, so a missing name
            // outranks too many cameras, which outranks none selected.
            HasWarning = false;
            if (_checkedChannelsIds != null && !_checkedChannelsIds.Any())
            {
                Warning = LocalizationResource.SelectAtLeastOneCamera;
                HasWarning = true;
            }

            if (_checkedChannelsIds != null && _checkedChannelsIds.Count > MaxChannelsCount)
            {
                Warning = $"{LocalizationResource.MaxCamerasCountIsSelected} - {MaxChannelsCount}";
                HasWarning = true;
            }

            if (string.IsNullOrWhiteSpace(ViewName))
            {
                Warning = LocalizationResource.NoViewName;
                HasWarning = true;
            }
        }
    }
}

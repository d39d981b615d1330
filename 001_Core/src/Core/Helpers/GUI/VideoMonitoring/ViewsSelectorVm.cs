using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.GUI.Views;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Services;
using Core.Helpers.Storage;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using static SharedLogic;
using MenuItem = Core.Helpers.Services.MenuItem;

namespace Core.Helpers.GUI.VideoMonitoring
{
    /// <summary>
    /// The views panel of the monitoring tab: a tile per view of the current server, then a tile
    /// that adds a view. A tap shows the view, a long press on a local view offers to edit or
    /// delete it; server views are read-only.
    /// </summary>
    public class ViewsSelectorVm : BaseViewModel
    {
        private readonly ICurrentViewController _currentViewController;
        private readonly ICustomDialogService _dialogService;
        private readonly ILogger _logger;
        private readonly INavigationService _navigationService;
        private readonly IViewsConfigManager _viewsConfigManager;

        public ViewsSelectorVm(IViewsConfigManager viewsConfigManager,
            ICurrentViewController currentViewController,
            INavigationService navigationService,
            ICustomDialogService dialogService,
            ILogger logger)
        {
            _viewsConfigManager = viewsConfigManager;
            _currentViewController = currentViewController;
            _navigationService = navigationService;
            _dialogService = dialogService;
            _logger = logger;

            AddViewCommand = new Command(AddView);
            SelectViewCommand = new Command(SelectView);
            ShowMenuActionCommand = new Command(ShowMenuAction);

            // Unsubscribed in Destroy.
            _viewsConfigManager.ViewWasChanged += OnViewWasChanged;
            _currentViewController.CurrentViewChanged += OnCurrentViewChanged;
        }

        public ICommand AddViewCommand { get; }
        public ICommand SelectViewCommand { get; }
        public ICommand ShowMenuActionCommand { get; }

        public ObservableCollection<ViewsSelectorItemVm> Views
        {
            get => NotifyPropertyGet(() => Views);
            private set => NotifyPropertySet(() => Views, value);
        }

        /// <summary>
        /// The tile of the view on screen. Set from the panel's selection, it shows the chosen
        /// view; the adding tile is not a view, so choosing it leaves the selection as it was.
        /// </summary>
        public ViewsSelectorItemVm CurrentView
        {
            get => NotifyPropertyGet(() => CurrentView);
            set
            {
                if (value?.View == null)
                {
                    // Posted, so the panel takes the old selection back after its own change.
                    Device.BeginInvokeOnMainThread(() => OnPropertyChanged(nameof(CurrentView)));
                    return;
                }

                SelectView(value);
            }
        }

        /// <summary>
        /// Fills the panel with the views of the current server, e.g. after a server change.
        /// </summary>
        public void Reload()
        {
            List<GridView> views = _viewsConfigManager.GetAllViews() ?? new List<GridView>();

            var items = new ObservableCollection<ViewsSelectorItemVm>(views.Select(view => new ViewsSelectorItemVm(view)));
            items.Add(new ViewsSelectorItemVm(null));
            Views = items;

            // CurrentView falls back to the first view and needs one.
            MarkCurrentView(views.Any() ? _currentViewController.CurrentView : null);
        }

        public void Destroy()
        {
            _viewsConfigManager.ViewWasChanged -= OnViewWasChanged;
            _currentViewController.CurrentViewChanged -= OnCurrentViewChanged;
        }

        private void OnViewWasChanged(object sender, ViewsChangedActionEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Reload();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "9E2F6A14-0B7D-4C83-A1E5-37D8C4F60B29", "fail update views panel");
                }
            });
        }

        private void OnCurrentViewChanged(GridView view)
        {
            MainThread.BeginInvokeOnMainThread(() => MarkCurrentView(view));
        }

        /// <summary>
        /// At most one tile is active; the adding tile never is.
        /// </summary>
        private void MarkCurrentView(GridView view)
        {
            if (Views == null)
            {
                return;
            }

            ViewsSelectorItemVm current = null;
            foreach (var item in Views)
            {
                item.IsActive = view != null && item.View?.ViewId == view.ViewId;
                if (item.IsActive)
                {
                    current = item;
                }
            }

            NotifyPropertySet(() => CurrentView, current);
        }

        private void SelectView(object obj)
        {
            try
            {
                var item = obj as ViewsSelectorItemVm;
                if (item?.View == null || item.IsActive)
                {
                    return;
                }

                // The controller stores the choice and raises CurrentViewChanged, which marks the
                // tile and shows the view.
                _currentViewController.ChangeCurrentView(item.View);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "3C7A95E0-6D12-4F8B-9B47-E0A1D25C84F6", "Couldn't select view");
            }
        }

        private async void AddView()
        {
            try
            {
                // Named like on the views page: with 3 views, the new name ends in "4".
                var index = Views?.Count(item => item.View != null) + 1 ?? 1;
                var view = new ViewVm(new GridView($"{LocalizationResource.NewView} {index}"));
                YandexMetricaReporter.ReportEvent("Добавляет новый вид");
                await OpenViewEditorAsync(view);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "B84D1E27-5F30-4A96-8C2B-61E7A9F0D35C", "Couldn't create new view", true);
            }
        }

        /// <summary>
        /// This is async void and runs from a command, so every exception is caught here.
        /// </summary>
        private async void ShowMenuAction(object obj)
        {
            try
            {
                var item = obj as ViewsSelectorItemVm;
                if (item?.View == null || item.IsServerView)
                {
                    return;
                }

                var editItem = new MenuItem
                {
                    Text = LocalizationResource.MenuEditTitle,
                    Icon = ImageSource.FromFile("icon_tune18px")
                };
                var deleteItem = new MenuItem
                {
                    Text = LocalizationResource.MenuDeleteTitle,
                    Icon = ImageSource.FromFile("icon_basket18px")
                };

                var selected = await _dialogService.ShowActionSheetDialogAsync(new[] { editItem, deleteItem });
                if (selected == editItem)
                {
                    await OpenViewEditorAsync(new ViewVm(item.View));
                }
                else if (selected == deleteItem)
                {
                    await RemoveViewAsync(item.View);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "E5B0C3D8-1A64-47F2-9D0E-8B2C6F4A7135", "Couldn't run view menu action", true);
            }
        }

        private async Task OpenViewEditorAsync(ViewVm editingView)
        {
            var parameters = new NavigationParameters
            {
                { ViewEditorVm.EditingViewParamName, editingView }
            };
            await _navigationService.NavigateAsync("ViewEditorPage", parameters);
        }

        /// <summary>
        /// The last view is never removed. The panel is refilled from ViewWasChanged.
        /// </summary>
        private async Task RemoveViewAsync(GridView view)
        {
            if (Views.Count(item => item.View != null) <= 1)
            {
                await _dialogService.ShowMessageAsync(MessageDialogType.Error, LocalizationResource.CannotRemoveLastView);
                return;
            }

            if (!await _dialogService.ShowConfirmAsync(LocalizationResource.ConfirmDeleteGrid))
            {
                return;
            }

            YandexMetricaReporter.ReportEvent("Удалил вид");
            _viewsConfigManager.RemoveView(view);
        }
    }
}

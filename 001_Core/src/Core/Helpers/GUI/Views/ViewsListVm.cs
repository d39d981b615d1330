/*
 * Drives the screen that lists saved grid views and lets the user reorder, select, add, edit and
 * remove them. OnNavigatedTo rebuilds ViewsList from the config manager, numbers the rows and
 * marks the active view. The current-view controller's change event keeps that mark in step until
 * Destroy unsubscribes. Reordering only sets a flag, and the whole list is saved in one call when
 * the page is left. Adding and editing both hand a ViewVm to the editor page, while removal
 * updates the list and the config manager directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Core.Helpers.GUI;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Services;
using Core.Helpers.Storage;
using Prism.Events;
using Prism.Navigation;
using static SharedLogic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Core.Helpers.GUI.Views
{
    public class ViewsListVm : BaseViewModel, IInitialize, IDestructible, INavigationAware, INavigatedAware
    {
        public ViewsListVm(INavigationService navigationService, 
            ICustomDialogService dialogService, 
            ILogger logger, 
            IEventAggregator eventAggregator,
            IViewsConfigManager viewsConfigManager,
            ICurrentViewController currentViewController)
        {
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _logger = logger;
            _viewsConfigManager = viewsConfigManager;
            _currentViewController = currentViewController;
            // Subscribed here and removed in Destroy. The handler reads ViewsList, which is null
            // until OnNavigatedTo runs, so an earlier event ends in the handler's catch and is
            // logged.
            _currentViewController.CurrentViewChanged += OnCurrentViewChanged;
            _dialogService = dialogService;

            AddViewCommand = new Command(AddView);
            RemoveViewCommand = new Command(RemoveView);
            EditViewCommand = new Command(EditView);
            SelectViewCommand = new Command(SelectView);
            ChangeViewsOrderingCommand = new Command(ChangeViewsOrdering);
        }

        public ICommand ChangeViewsOrderingCommand { get; }
        public ICommand SelectViewCommand { get; }
        public ICommand AddViewCommand { get; }
        public ICommand RemoveViewCommand { get; }
        public ICommand EditViewCommand { get; }
        
        public ObservableCollection<ViewVm> ViewsList { get => NotifyPropertyGet(() => ViewsList); set => NotifyPropertySet(() => ViewsList, value); }
        public bool IsLoading { get => NotifyPropertyGet(() => IsLoading); set => NotifyPropertySet(() => IsLoading, value); }

        private readonly ICurrentViewController _currentViewController;

        private readonly ICustomDialogService _dialogService;

        private readonly IEventAggregator _eventAggregator;

        private readonly ILogger _logger;

        private readonly INavigationService _navigationService;
        private readonly IViewsConfigManager _viewsConfigManager;
        /// <summary>
        /// Set by ChangeViewsOrdering and cleared once OnNavigatedFrom has saved, so leaving the
        /// page without reordering writes nothing.
        /// </summary>
        private bool _orderingWasChanged;

        public void Destroy()
        {
            _currentViewController.CurrentViewChanged -= OnCurrentViewChanged;
        }

        public void Initialize(INavigationParameters parameters)
        {
            YandexMetricaReporter.ReportEvent("Открыл настройку видов");
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (!_orderingWasChanged)
            {
                return;
            }

            // The saved order is ViewsList's order at the moment of leaving. ToList materializes
            // the lazy Select before it is handed to SaveViews.
            IEnumerable<GridView> viewsToSave = ViewsList.Select(viewVm => viewVm.View);
            _viewsConfigManager.SaveViews(viewsToSave.ToList());
            _orderingWasChanged = false;
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // A new collection is built on each visit and swapped in whole, so the rows match
            // whatever GetAllViews returns now.
            List<GridView> gridViews = _viewsConfigManager.GetAllViews();

            var viewsList = new ObservableCollection<ViewVm>();
            foreach (GridView view in gridViews)
            {
                var viewVm = new ViewVm(view);
                viewsList.Add(viewVm);
            }

            ViewsList = viewsList;
            UpdateIndexes();
            
            // Applies the active mark to the freshly built rows, which the handler would otherwise
            // do only on the next change event.
            OnCurrentViewChanged(_currentViewController.CurrentView);
        }

        /// <summary>
        /// Runs after a reorder. It renumbers the rows at once and leaves saving to
        /// OnNavigatedFrom.
        /// </summary>
        private void ChangeViewsOrdering()
        {
            _orderingWasChanged = true;
            UpdateIndexes();
        }

        private void OnCurrentViewChanged(GridView currentView)
        {
            try
            {
                // Every flag is cleared first so at most one row stays active. If no row's ViewId
                // matches, none is marked.
                ViewsList.ForEach(v => v.IsActiveView = false);
                var activeViewVm = ViewsList.FirstOrDefault(v => v.View.ViewId == currentView.ViewId);
                if (activeViewVm != null)
                {
                    activeViewVm.IsActiveView = true;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "c8048c39-fb33-4050-ae79-c433ecded247",
                    "fail update current view in views list");
            }
        }

        private async void SelectView(object obj)
        {
            try
            {
                // A hard cast: a parameter of another type throws InvalidCastException and is
                // logged, while null passes the cast and returns early.
                var view = (ViewVm)obj;
                if (view == null)
                {
                    return;
                }

                // On the main thread, this page is popped first, then the chosen view is made
                // current, then tab 0 is announced through the event aggregator.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await _navigationService.GoBackAsync();
                    _currentViewController.ChangeCurrentView(view.View, true);
                    _eventAggregator.GetEvent<SelectedTabChangedEvent>().Publish(0);
                });
            }
            catch (Exception e)
            {
                _logger.LogError(e, "4ff807f0-b1c2-400e-b080-fd25jjjjc243",
                    "Couldn't go to monitoring tab and select view");
            }
        }

        private async void AddView()
        {
            try
            {
                // The default name number is one past the count, so with 3 views the new one is
                // titled with the NewView text and 4. The ViewVm is not added to ViewsList here.
                int index = ViewsList.Count + 1;
                var view = new ViewVm(new GridView($"{LocalizationResource.NewView} {index}"));
                YandexMetricaReporter.ReportEvent("Добавляет новый вид");
                await OpenViewEditor(view);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "79017b3e-eb3e-4b31-8375-4dc1e8a4b07a",
                    "Couldn't create new view", true);
            }
        }

        private async void EditView(object obj)
        {
            try
            {
                // The as-cast yields null for other types, and that null is passed to the editor
                // unchanged.
                var view = obj as ViewVm;
                await OpenViewEditor(view);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "41f4334a-b1dd-4470-907e-5a3202ed3d40",
                    "Couldn't open view for editing", true);
            }
        }

        private async Task OpenViewEditor(ViewVm editingView)
        {
            try
            {
                // New and existing views both reach the editor page under the same key,
                // EditingView.
                var parameters = new NavigationParameters
                {
                    { "EditingView", editingView }
                };
                await _navigationService.NavigateAsync("ViewEditorPage", parameters);
            }
            catch (Exception e)
            {
                // Navigation failures are logged here and not rethrown, so the catch blocks in
                // AddView and EditView only see errors raised before this method is awaited.
                _logger.LogError(e, "4ff807f0-b1c2-400e-b080-fd25da81c243", "Couldn't open view editor", true);
            }
        }

        private async void RemoveView(object obj)
        {
            try
            {
                var removingViewVm = obj as ViewVm;
                if (removingViewVm == null)
                {
                    return;
                }

                // The last remaining view cannot be removed. The user gets an error dialog instead
                // of the confirmation prompt.
                if (ViewsList.Count == 1)
                {
                    await _dialogService.ShowMessageAsync(MessageDialogType.Error, LocalizationResource.CannotRemoveLastView);
                    return;
                }

                bool isConfirmedToDelete = await _dialogService.ShowConfirmAsync(LocalizationResource.ConfirmDeleteGrid);
                if (!isConfirmedToDelete)
                {
                    return;
                }

                YandexMetricaReporter.ReportEvent("Удалил вид");
                IsLoading = true;
                // The row leaves the bound list before the stored view is removed, and rows are
                // renumbered after both. For example, removing row 2 of 3 makes the old row 3
                // become 2.
                ViewsList.Remove(removingViewVm);
                _viewsConfigManager.RemoveView(removingViewVm.View);
                UpdateIndexes();

                IsLoading = false;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "29dfb3f8-4d82-4b70-b963-64019c500ce0",
                    "Couldn't save views list", true);
            }
        }

        /// <summary>
        /// Numbers the rows from 1 in list order. ViewsList must already be set, which
        /// OnNavigatedTo ensures before the first call.
        /// </summary>
        private void UpdateIndexes()
        {
            int index = 1;
            foreach (ViewVm view in ViewsList)
            {
                view.Index = index;
                index++;
            }
        }
    }
}

/*
 * Fits a grid of view items to the available width and keeps the selector's height between one and
 * three rows as the bound view model's Views collection changes. Size changes recompute the grid
 * span and height, and binding context changes move event subscriptions from the old view model to
 * the new one. The selected item is scrolled into view on the first OnAppearing call and each time
 * the selection handler runs.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.VideoMonitoring
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewsSelectorView
    {
        public const int ViewItemWidth = 72;
        public const int ViewItemHeight = 88;

        /// <summary>
        /// Stays true after the first OnAppearing call, so later calls do not scroll again.
        /// </summary>
        private bool _isScrolledAfterFirstViewAllocation;
        private ViewsSelectorVm _viewsSelectorVm;

        public ViewsSelectorView()
        {
            InitializeComponent();

            HeightRequest = ViewItemHeight;
        }

        public void OnAppearing()
        {
            if (_isScrolledAfterFirstViewAllocation)
                return;

            ScrollToSelectedViewItem();

            _isScrolledAfterFirstViewAllocation = true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            viewsGridLayout.Span = GetViewsCountInRow();

            UpdateViewsSelectorHeight();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Detaching from the previous view model first stops its events from resizing this
            // view once another context is bound.
            if (_viewsSelectorVm != null)
            {
                _viewsSelectorVm.PropertyChanged -= OnPropertyChanged;

                if (_viewsSelectorVm.Views != null)
                    _viewsSelectorVm.Views.CollectionChanged -= OnViewsCollectionChanged;
            }

            _viewsSelectorVm = BindingContext as ViewsSelectorVm;

            if (_viewsSelectorVm != null)
            {
                _viewsSelectorVm.PropertyChanged += OnPropertyChanged;

                if (_viewsSelectorVm.Views != null)
                    _viewsSelectorVm.Views.CollectionChanged += OnViewsCollectionChanged;
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ViewsSelectorVm.Views))
                return;

            // A newly assigned Views collection gets the handler here so its adds and removes keep
            // updating the span and height.
            if (_viewsSelectorVm.Views != null)
                _viewsSelectorVm.Views.CollectionChanged += OnViewsCollectionChanged;

            UpdateViewsSelectorHeight();
        }

        private void OnViewsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            viewsGridLayout.Span = GetViewsCountInRow();

            UpdateViewsSelectorHeight();
        }

        private void UpdateViewsSelectorHeight()
        {
            // Width is negative until layout has allocated a size, so the height is left unchanged
            // before then.
            if (_viewsSelectorVm?.Views == null || Width < 0)
                return;

            var columnsCount = GetViewsCountInRow();

            // With width 300 there are 4 columns, so 10 views give 2.5, rounded up to 3 rows and a
            // height of 264; 20 views give 5, capped at 3; and 0 views still reserve one row of
            // 88.
            var rowsCount = (double) _viewsSelectorVm.Views.Count / columnsCount;

            if (rowsCount % 1 > 0)
                rowsCount = Math.Truncate(rowsCount) + 1;

            if (rowsCount == 0)
                rowsCount = 1;

            if (rowsCount > 3)
                rowsCount = 3;

            HeightRequest = (int) rowsCount * ViewItemHeight;
        }

        private void OnSelectedViewChanged(object sender, SelectionChangedEventArgs e)
        {
            ScrollToSelectedViewItem();
        }

        private void ScrollToSelectedViewItem()
        {
            // Any exception from ScrollTo is swallowed, so a failed scroll leaves the selection
            // unchanged.
            try
            {
                if (viewsCollection.SelectedItem == null)
                    return;

                viewsCollection.ScrollTo(viewsCollection.SelectedItem);
            }
            catch
            {
                // skip
            }
        }

        private int GetViewsCountInRow()
        {
            // Width 150 gives 2 columns, and widths under 72 or negative give 1, so the row count
            // never divides by zero.
            var viewsCount = Math.Truncate(Width / ViewItemWidth);

            if (viewsCount <= 0)
                viewsCount = 1;

            return Convert.ToInt32(viewsCount);
        }
    }
}

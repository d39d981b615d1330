// Stands in for Sharpnado's HorizontalListView, HorizontalListViewLayout and DraggableViewCell as
// ViewsListPage.xaml uses them: ListLayout="Grid", ColumnCount="1", ItemsSource bound to the view
// model's ObservableCollection, an ItemTemplate whose root is a DraggableViewCell, CollectionPadding,
// ItemSpacing, ItemHeight, EnableDragAndDrop and DragAndDropEndedCommand (which only renumbers the
// already reordered collection). The list is a vertical scroll of rows of ColumnCount items, one view
// built from the template per item and all rebuilt when the collection changes. With drag and drop
// on, dragging an item (a pan gesture) moves it in the bound list to where it was dropped, then runs
// DragAndDropEndedCommand.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.RenderedViews
{
    public enum HorizontalListViewLayout
    {
        /// <summary>
        /// This stub has only Grid, unlike Sharpnado's HorizontalListViewLayout, which also offers
        /// Linear and Carousel layouts.
        /// </summary>
        Grid,
    }

    /// <summary>The root of a HorizontalListView item template.</summary>
    public class DraggableViewCell : ViewCell
    {
    }

    public class HorizontalListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(HorizontalListView),
            propertyChanged: (b, o, n) => ((HorizontalListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(HorizontalListView), propertyChanged: Rebuild);

        public static readonly BindableProperty ColumnCountProperty = BindableProperty.Create(
            nameof(ColumnCount), typeof(int), typeof(HorizontalListView), 1, propertyChanged: Rebuild);

        /// <summary>
        /// ListLayout is stored here but never read, so the items are always laid out as a vertical
        /// grid of ColumnCount columns, whatever the setting.
        /// </summary>
        public static readonly BindableProperty ListLayoutProperty = BindableProperty.Create(
            nameof(ListLayout), typeof(HorizontalListViewLayout), typeof(HorizontalListView), HorizontalListViewLayout.Grid);

        public static readonly BindableProperty CollectionPaddingProperty = BindableProperty.Create(
            nameof(CollectionPadding), typeof(Thickness), typeof(HorizontalListView), default(Thickness),
            propertyChanged: (b, o, n) => ((HorizontalListView)b)._grid.Padding = (Thickness)n);

        public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(
            nameof(ItemSpacing), typeof(int), typeof(HorizontalListView), 0, propertyChanged: Rebuild);

        public static readonly BindableProperty ItemHeightProperty = BindableProperty.Create(
            nameof(ItemHeight), typeof(double), typeof(HorizontalListView), 0d, propertyChanged: Rebuild);

        public static readonly BindableProperty EnableDragAndDropProperty = BindableProperty.Create(
            nameof(EnableDragAndDrop), typeof(bool), typeof(HorizontalListView), false, propertyChanged: Rebuild);

        public static readonly BindableProperty DragAndDropEndedCommandProperty = BindableProperty.Create(
            nameof(DragAndDropEndedCommand), typeof(ICommand), typeof(HorizontalListView));

        private readonly Grid _grid = new Grid();
        private double _dragX, _dragY;

        public HorizontalListView()
        {
            Content = new ScrollView { Orientation = ScrollOrientation.Vertical, Content = _grid };
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int ColumnCount { get => (int)GetValue(ColumnCountProperty); set => SetValue(ColumnCountProperty, value); }
        public HorizontalListViewLayout ListLayout { get => (HorizontalListViewLayout)GetValue(ListLayoutProperty); set => SetValue(ListLayoutProperty, value); }
        public Thickness CollectionPadding { get => (Thickness)GetValue(CollectionPaddingProperty); set => SetValue(CollectionPaddingProperty, value); }
        public int ItemSpacing { get => (int)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
        public double ItemHeight { get => (double)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }
        public bool EnableDragAndDrop { get => (bool)GetValue(EnableDragAndDropProperty); set => SetValue(EnableDragAndDropProperty, value); }
        public ICommand DragAndDropEndedCommand { get => (ICommand)GetValue(DragAndDropEndedCommandProperty); set => SetValue(DragAndDropEndedCommandProperty, value); }

        private int Columns => Math.Max(1, ColumnCount);

        private static void Rebuild(BindableObject bindable, object oldValue, object newValue) => ((HorizontalListView)bindable).Rebuild();

        private void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnCollectionChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        /// <summary>
        /// Every change to the source or to a layout setting clears the grid and builds one view
        /// per item again. Sharpnado's native renderers recycle item views instead.
        /// </summary>
        private void Rebuild()
        {
            _grid.Children.Clear();
            _grid.RowDefinitions.Clear();
            _grid.ColumnDefinitions.Clear();
            _grid.RowSpacing = _grid.ColumnSpacing = ItemSpacing;
            for (var c = 0; c < Columns; c++)
                _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            if (ItemsSource == null)
                return;

            var index = 0;
            foreach (var item in ItemsSource)
            {
                if (index % Columns == 0)
                    _grid.RowDefinitions.Add(new RowDefinition { Height = ItemHeight > 0 ? new GridLength(ItemHeight) : GridLength.Auto });
                var view = CreateItemView(item);
                Grid.SetRow(view, index / Columns);
                Grid.SetColumn(view, index % Columns);
                _grid.Children.Add(view);
                index++;
            }
        }

        private View CreateItemView(object item)
        {
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var content = template?.CreateContent();
            var view = content is ViewCell cell ? cell.View : content as View;
            view = view ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            if (EnableDragAndDrop)
            {
                // Dragging here is a pan gesture handled in shared code, not Sharpnado's native
                // drag. Drop rounds the pan totals to whole slots. For example, with 3 columns,
                // rows 100 high, spacing 10 and a pan of (0, 230), the item moves 2 rows, which is
                // 6 places.
                var pan = new PanGestureRecognizer();
                pan.PanUpdated += (s, e) => OnItemPanned(view, e);
                view.GestureRecognizers.Add(pan);
            }

            return view;
        }

        private void OnItemPanned(View view, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    _dragX = _dragY = 0;
                    break;
                case GestureStatus.Running:
                    // The item follows the finger; the totals are kept, since Completed reports none.
                    view.TranslationX = _dragX = e.TotalX;
                    view.TranslationY = _dragY = e.TotalY;
                    break;
                case GestureStatus.Canceled:
                    view.TranslationX = view.TranslationY = 0;
                    break;
                case GestureStatus.Completed:
                    view.TranslationX = view.TranslationY = 0;
                    Drop(_grid.Children.IndexOf(view), view);
                    break;
            }
        }

        /// <summary>Moves the item dragged from <paramref name="from"/> to the slot under the drop point.</summary>
        private void Drop(int from, View view)
        {
            if (from < 0 || !(ItemsSource is IList list) || list.IsReadOnly || list.IsFixedSize)
                return;
            var rowStep = (ItemHeight > 0 ? ItemHeight : view.Height) + ItemSpacing;
            var columnStep = view.Width + ItemSpacing;
            var rows = rowStep > 0 ? (int)Math.Round(_dragY / rowStep) : 0;
            var columns = Columns > 1 && columnStep > 0 ? (int)Math.Round(_dragX / columnStep) : 0;
            var to = Math.Max(0, Math.Min(list.Count - 1, from + rows * Columns + columns));
            _dragX = _dragY = 0;
            if (to == from)
                return;

            var item = list[from];
            list.RemoveAt(from);
            list.Insert(to, item);
            if (DragAndDropEndedCommand?.CanExecute(null) == true)
                DragAndDropEndedCommand.Execute(null);
        }
    }
}

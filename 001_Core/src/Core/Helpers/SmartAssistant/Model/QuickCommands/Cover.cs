using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Core.Helpers.SmartAssistant.Model.QuickCommands
{
    /// <summary>
    /// A cover laid over the chat with a menu at its bottom. The menu holds one cell per item of
    /// ItemsSource, made from ItemTemplate with the item as its BindingContext. A tap on a cell raises
    /// OnCellClick with that cell; a tap on the cover around the menu raises OnCoverClick with the
    /// cover. Hiding it is left to the listener.
    /// </summary>
    public class Cover : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(Cover), null,
            propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(Cover), null,
            propertyChanged: (bindable, oldValue, newValue) => ((Cover)bindable).UpdateCells());

        private readonly TableSection _cells = new TableSection();

        public Cover()
        {
            var shade = new BoxView { BackgroundColor = Color.Transparent };
            var coverTap = new TapGestureRecognizer();
            coverTap.Tapped += (sender, e) => OnCoverClick?.Invoke(this, this);
            shade.GestureRecognizers.Add(coverTap);

            var menu = new TableView
            {
                Intent = TableIntent.Menu,
                HasUnevenRows = true,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                Root = new TableRoot { _cells },
            };

            Content = new Grid { Children = { shade, menu } };
        }

        public event EventHandler<Cover> OnCoverClick;

        public event EventHandler<Cell> OnCellClick;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// An ItemsSource that reports its changes is followed, so items added after it was set get
        /// their cells too.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var cover = (Cover)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= cover.OnItemsChanged;
            }

            if (newValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += cover.OnItemsChanged;
            }

            cover.UpdateCells();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => UpdateCells();

        private void UpdateCells()
        {
            foreach (var cell in _cells)
            {
                cell.Tapped -= OnCellTapped;
            }

            _cells.Clear();
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }

            foreach (var item in ItemsSource)
            {
                var template = ItemTemplate is DataTemplateSelector selector
                    ? selector.SelectTemplate(item, this)
                    : ItemTemplate;
                if (!(template.CreateContent() is Cell cell))
                {
                    continue;
                }

                cell.BindingContext = item;
                cell.Tapped += OnCellTapped;
                _cells.Add(cell);
            }
        }

        private void OnCellTapped(object sender, EventArgs e) => OnCellClick?.Invoke(this, (Cell)sender);
    }
}

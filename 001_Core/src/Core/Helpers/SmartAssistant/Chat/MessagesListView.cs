using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Core.Helpers.SmartAssistant.Chat
{
    /// <summary>
    /// The chat's message list. It keeps the newest message in view: ScrollToBottom jumps to the last
    /// item, and so does every item added at the end of ItemsSource. When the first item comes into
    /// view, LoadMoreCommand asks for older messages, which arrive at the top.
    /// </summary>
    public class MessagesListView : ListView
    {
        public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create(
            nameof(LoadMoreCommand), typeof(ICommand), typeof(MessagesListView), null);

        private INotifyCollectionChanged _observedItems;

        public MessagesListView()
        {
            ItemAppearing += OnItemAppearing;
        }

        public ICommand LoadMoreCommand
        {
            get => (ICommand)GetValue(LoadMoreCommandProperty);
            set => SetValue(LoadMoreCommandProperty, value);
        }

        /// <summary>
        /// Without animation, so the list opens on its newest message.
        /// </summary>
        public void ScrollToBottom()
        {
            var lastItem = ItemsSource?.Cast<object>().LastOrDefault();
            if (lastItem != null)
            {
                ScrollTo(lastItem, ScrollToPosition.End, false);
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName != nameof(ItemsSource))
            {
                return;
            }

            if (_observedItems != null)
            {
                _observedItems.CollectionChanged -= OnItemsChanged;
            }

            _observedItems = ItemsSource as INotifyCollectionChanged;
            if (_observedItems != null)
            {
                _observedItems.CollectionChanged += OnItemsChanged;
            }
        }

        /// <summary>
        /// Older pages are inserted at the top and leave the position alone; a new message at the end
        /// scrolls to it.
        /// </summary>
        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add
                && sender is IList items
                && e.NewStartingIndex + e.NewItems.Count == items.Count)
            {
                ScrollToBottom();
            }
        }

        private void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (e.ItemIndex == 0 && LoadMoreCommand?.CanExecute(null) == true)
            {
                LoadMoreCommand.Execute(null);
            }
        }
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Core.Helpers.GUI.Utils
{
    /// <summary>
    /// ObservableCollection that takes many items in one change, so a bound list updates once
    /// instead of once per item.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Inserts the items in their order, starting at index, and raises one Add notification
        /// for all of them. Nothing is raised when there are none.
        /// </summary>
        public void InsertRange(int index, IEnumerable<T> collection)
        {
            CheckReentrancy();

            var items = collection.ToList();
            if (items.Count == 0)
            {
                return;
            }

            for (var i = 0; i < items.Count; i++)
            {
                Items.Insert(index + i, items[i]);
            }

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items, index));
        }
    }
}

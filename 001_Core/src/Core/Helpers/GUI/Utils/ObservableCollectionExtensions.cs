using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Core.Helpers.GUI.Utils
{
    /// <summary>
    /// Turns query results into collections that bound lists can watch.
    /// </summary>
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Enumerates the source once, now; later changes to it are not followed.
        /// </summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }
    }
}

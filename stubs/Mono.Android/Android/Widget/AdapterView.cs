// Stands in for Android.Widget.AdapterView of Mono.Android: the adapter a list shows, and the item
// clicks it reports (nobody taps here; PerformItemClick is how an item is clicked).
using System;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public BaseAdapter Adapter { get; set; }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>True when a listener heard the click.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            var handler = ItemClick;
            handler?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return handler != null;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }
}

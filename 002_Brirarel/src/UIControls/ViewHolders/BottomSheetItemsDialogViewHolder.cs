/*
 * Holds one row of a bottom-sheet action list and exposes its TextAction text view. Tapping the
 * RecyclerItemLayout container raises ItemClicked with the whole row view. The click handler is
 * attached once in the constructor, so it stays with the holder when RecyclerView reuses it for
 * other rows.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;

namespace Brirarel.UIControls.ViewHolders
{
    public class BottomSheetItemsDialogViewHolder : RecyclerView.ViewHolder
    {
        public BottomSheetItemsDialogViewHolder(View itemView) : base(itemView)
        {
            ItemText = itemView.FindViewById<TextView>(Resource.Id.TextAction);
            var actionLayoutView = itemView.FindViewById<LinearLayoutCompat>(Resource.Id.RecyclerItemLayout);
            actionLayoutView.Click += (sender, args) =>
            {
                RaiseItemClicked(itemView);
            };
        }
        public event Action<View> ItemClicked;
        public TextView ItemText { get; set; }

        private void RaiseItemClicked(View view)
        {
            ItemClicked?.Invoke(view);
        }
    }
}

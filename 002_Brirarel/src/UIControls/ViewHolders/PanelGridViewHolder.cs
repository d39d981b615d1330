/*
 * Binds a small grid entry with a thumbnail and a name. A tap anywhere on its container raises
 * Clicked, with itemView as the sender.
 */
using System;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Brirarel.Util;

namespace Brirarel.UIControls.ViewHolders
{
    public class PanelGridViewHolder : RecyclerView.ViewHolder
    {
        public ImageView GridIcon { get; set; }

        public TextView GridName { get; set; }

        public LinearLayout Container { get; set; }

        public event EventHandler Clicked;

        public PanelGridViewHolder(View itemView) : base(itemView)
        {
            GridName = itemView.FindViewById<TextView>(Resource.Id.panel_grid_name);
            GridIcon = itemView.FindViewById<ImageView>(Resource.Id.panel_grid_thumbnail);
            Container = itemView.FindViewById<LinearLayout>(Resource.Id.panel_grid_view_container);

            Container.Click += (sender, args) =>
            {
                RaiseClicked(itemView);
            };
        }

        /// <summary>
        /// Hands the thumbnail's ImageView to BitmapHelper.RecycleBitmap.
        /// </summary>
        public void RemoveImage()
        {
            BitmapHelper.RecycleBitmap(GridIcon);
        }

        private void RaiseClicked(object sender)
        {
            Clicked?.Invoke(sender, EventArgs.Empty);
        }
    }
}

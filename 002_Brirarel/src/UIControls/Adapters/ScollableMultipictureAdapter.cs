/*
 * Feeds a fixed number of camera cells to a RecyclerView grid. Each cell's height comes from
 * CellSizeCalculator applied to ViewSize when the cell is created and again whenever it is bound.
 * Binding clears the old picture and raises CellAppeared with the position and cell, so the
 * subscriber supplies the frame for that camera. Click and long-click events from each cell holder
 * are forwarded through the adapter's own events.
 */
using System;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Core.Helpers.Helpers;
using Core.Helpers.ScrollableMultipicture;
using Brirarel.UIControls.ViewHolders;
using OperationCanceledException = System.OperationCanceledException;

namespace Brirarel.UIControls.Adapters
{
    public class ScollableMultipictureAdapter : RecyclerView.Adapter
    {
        private readonly CellSizeCalculator _cellSizeCalculator;

        public event EventHandler<MultipictureCellAppearEventArgs<Bitmap>> CellAppeared;

        public event EventHandler CellClicked;
        public event EventHandler CellLongClicked;

        public Size ViewSize { get; set; }

        public ScollableMultipictureAdapter(int camerasCount, CellSizeCalculator cellSizeCalculator)
        {
            // ItemCount is fixed at construction; a change in the camera count needs a new
            // adapter.
            ItemCount = camerasCount;
            _cellSizeCalculator = cellSizeCalculator;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders of another type are left untouched.
            if (holder is ScrollableMultipictureCellViewHolder cell)
            {
                var itemView = cell.ItemView;
                // Recomputed on every bind, so a ViewSize changed after creation still reaches
                // recycled cells.
                SetItemViewLayoutParameters(itemView);
                // Clears the bitmap so a recycled cell does not show the previous camera's frame
                // while CellAppeared handlers load the new one.
                cell.FrameImage.SetImageBitmap(null);
                var args = new MultipictureCellAppearEventArgs<Bitmap>(position, cell);
                CellAppeared?.Invoke(this, args);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var layoutView = LayoutInflater
                .From(parent.Context)
                .Inflate(Resource.Layout.CameraFrame, parent, false);
            SetItemViewLayoutParameters(layoutView);
            var cell = new ScrollableMultipictureCellViewHolder(layoutView);
            // Subscribed once per holder here, not on bind, so a recycled holder does not forward
            // a click twice.
            cell.CellClicked += OnCellClicked;
            cell.CellLongClicked += OnCellLongClicked;
            return cell;
        }

        public override int ItemCount { get; }

        private void OnCellClicked(object sender, EventArgs eventArgs)
        {
            // The sender of the cell's event is passed on, so handlers can tell which cell was
            // clicked.
            CellClicked?.Invoke(sender, EventArgs.Empty);
        }

        private void OnCellLongClicked(object sender, EventArgs eventArgs)
        {
            CellLongClicked?.Invoke(sender, EventArgs.Empty);
        }

        private void SetItemViewLayoutParameters(View itemView)
        {
            var cellHeight = _cellSizeCalculator.Calculate(ViewSize).Height;
            // The cast requires the RecyclerView to use a GridLayoutManager; only the height is
            // changed and the width is left to the grid.
            var cellLayoutParams = (GridLayoutManager.LayoutParams) itemView.LayoutParameters;
            cellLayoutParams.Height = cellHeight;
            itemView.LayoutParameters = cellLayoutParams;
        }
    }
}

/*
 * A black grid of MultipictureCell children that can be tapped, long-pressed or dragged onto one
 * another to swap places. Each touch goes first to a GestureDetectorCompat; only events it does
 * not consume reach the ViewDragHelper, whose callback reports when a cell is captured and
 * released. While a cell is captured it is drawn above the others and further capture is turned
 * off. On release, the cell nearest the dragged cell's centre trades layout parameters and list
 * position with it, and CellsSwapped reports both indices. The drag helper exists only after
 * ReinitializeGestureDetectors runs with dragging enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Manager;
using Brirarel.Models;
using Brirarel.UIControls.Helpers;

namespace Brirarel.Views.Multipicture
{
    public sealed class MultipictureView : GridLayout, GestureDetector.IOnGestureListener
    {
        private const float DragHelperSensitivity = 1.0f;

        public bool IsDraggingEnabled { get; set; } = true;

        private MultipictureDragCallback _dragCallback;
        private ViewDragHelper _dragHelper;
        private GestureDetectorCompat _gestureDetector;

        /// <summary>
        /// Constructor the Xamarin runtime uses when wrapping an existing Java object.
        /// </summary>
        public MultipictureView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            DraggingState = ViewDragHelper.StateIdle;
            _gestureDetector = new GestureDetectorCompat(Context, this);
            SetBackgroundColor(Color.Black);
        }

        public MultipictureView(Context context) : base(context)
        {
            DraggingState = ViewDragHelper.StateIdle;
            _gestureDetector = new GestureDetectorCompat(Context, this);
            SetBackgroundColor(Color.Black);
        }

        public MultipictureView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DraggingState = ViewDragHelper.StateIdle;
            _gestureDetector = new GestureDetectorCompat(Context, this);
            SetBackgroundColor(Color.Black);
        }


        public event EventHandler CellTapped;
        public event EventHandler CellLongPressed;
        public event EventHandler<CellsSwappedEventArgs> CellsSwapped;

        public int DraggingState { get; set; }

        /// <summary>
        /// Returning false leaves the down event unconsumed, so OnTouchEvent passes it to the drag
        /// helper, which needs it to start tracking. OnScroll and OnFling likewise leave moves to
        /// the drag helper.
        /// </summary>
        public bool OnDown(MotionEvent e)
        {
            return false;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            return false;
        }

        /// <summary>
        /// Picks the cell under the finger, or the first cell when none contains the point.
        /// </summary>
        public void OnLongPress(MotionEvent e)
        {
            var cell = GetNearestCell(e.GetX(), e.GetY());
            RaiseCellLongPressed(cell);
        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return false;
        }

        public void OnShowPress(MotionEvent e)
        {
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            var cell = GetNearestCell(e.GetX(), e.GetY());
            RaiseCellTapped(cell);
            return true;
        }

        /// <summary>
        /// On success the view always claims the event so it keeps getting the whole gesture. Any
        /// exception is swallowed and the event goes to the base implementation.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            try
            {
                if (!_gestureDetector.OnTouchEvent(e))
                    _dragHelper?.ProcessTouchEvent(e);

                return true;
            }
            catch (Exception)
            {
            }

            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// Lazily walks the children, skipping any that are not cells, and rewrites each cell's
        /// Position to its index among cells. Example: children [cell, other view, cell] get
        /// positions 0 and 1. Positions change only as far as the sequence is enumerated.
        /// </summary>
        public IEnumerable<MultipictureCell> GetCells()
        {
            var count = 0;
            for (var i = 0; i < ChildCount; ++i)
            {
                var cell = GetChildAt(i) as MultipictureCell;
                if (cell != null)
                {
                    cell.Position = count;
                    yield return cell;
                    ++count;
                }
            }
        }

        /// <summary>
        /// Removes only the images; the cells stay in the grid.
        /// </summary>
        public void ClearCells()
        {
            foreach (var cell in GetCells())
                cell.RemoveImage();
        }

        /// <summary>
        /// The gesture detector is always rebuilt. With dragging disabled the method returns early
        /// and leaves any existing drag callback and helper in place. Handlers are detached before
        /// disposal so the old callback no longer reaches this view.
        /// </summary>
        public void ReinitializeGestureDetectors()
        {
            _gestureDetector?.Dispose();
            _gestureDetector = new GestureDetectorCompat(Context, this);

            if (!IsDraggingEnabled)
                return;

            if (_dragCallback != null)
            {
                _dragCallback.CellReleased -= OnCellReleased;
                _dragCallback.CellCaptured -= OnCellCaptured;
                _dragCallback.Dispose();
            }

            _dragCallback = new MultipictureDragCallback(this);
            _dragCallback.CellReleased += OnCellReleased;
            _dragCallback.CellCaptured += OnCellCaptured;

            _dragHelper?.Dispose();
            _dragHelper = ViewDragHelper.Create(this, DragHelperSensitivity, _dragCallback);
        }

        protected override void OnFinishInflate()
        {
            // Makes the framework ask GetChildDrawingOrder for the order in which children are
            // drawn.
            ChildrenDrawingOrderEnabled = true;
            base.OnFinishInflate();
        }

        /// <summary>
        /// Swaps the captured child's index with the last slot so it is drawn on top. Example: 4
        /// children with child 1 captured gives the order [0, 3, 2, 1].
        /// </summary>
        protected override int GetChildDrawingOrder(int childCount, int i)
        {
            var capturedCell = GetCapturedCell();
            if (capturedCell == null)
                return base.GetChildDrawingOrder(childCount, i);

            var indexOfChild = IndexOfChild(capturedCell);
            if (indexOfChild < 0) 
                return base.GetChildDrawingOrder(childCount, i);

            var childrenCount = Enumerable.Range(0, childCount).ToList();
            var lastChild = childrenCount.Last();
            childrenCount[childrenCount.Count - 1] = indexOfChild;
            childrenCount[indexOfChild] = lastChild;
            return childrenCount[i];
        }

        private static void Swap<T>(IList<T> list, int indexA, int indexB)
        {
            var tmp = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = tmp;
        }

        /// <summary>
        /// The redraw applies the new drawing order. Dragging stays off on the callback until the
        /// release handler turns it back on.
        /// </summary>
        private void OnCellCaptured(object sender, MultipictureCellDraggingEventArgs args)
        {
            Invalidate();

            SetDraggingEnabled(false);
        }

        /// <summary>
        /// The centre is taken at the dragged position before layout. RequestLayout lets the grid
        /// place the cell back in its slot on the next pass.
        /// </summary>
        private void OnCellReleased(object sender, MultipictureCellDraggingEventArgs args)
        {
            var cell = args.Cell;
            var cellCenterX = cell.GetX() + cell.Width / 2f;
            var cellCenterY = cell.GetY() + cell.Height / 2f;
            RequestLayout();

            // The dragged cell is measured from its starting position, so dropping it near home
            // picks itself and no swap happens.
            var nearestCell = GetNearestCell(cellCenterX, cellCenterY, cell, args.InitialX, args.InitialY);
            if (nearestCell != cell)
                SwapCells(cell, nearestCell);

            SetDraggingEnabled(true);
        }

        /// <summary>
        /// Exchanging LayoutParameters moves each cell into the other's grid slot. All children are
        /// then removed and only cells are added back, in swapped order. The reported indices are
        /// the cells' positions before the swap.
        /// </summary>
        private void SwapCells(MultipictureCell one, MultipictureCell theOther)
        {
            var cells = GetCells().ToList();

            var indexOne = cells.IndexOf(one);
            var indexAnother = cells.IndexOf(theOther);

            var layoutParams = one.LayoutParameters;
            one.LayoutParameters = theOther.LayoutParameters;
            theOther.LayoutParameters = layoutParams;

            Swap(cells, indexOne, indexAnother);

            RemoveAllViewsInLayout();

            foreach (var cell in cells)
                AddView(cell);

            Invalidate();

            RaiseCellsSwapped(indexOne, indexAnother);
        }

        private void SetDraggingEnabled(bool enabled)
        {
            _dragCallback.DraggingEnabled = enabled;
        }

        /// <summary>
        /// Squared distances keep the same ordering as true distances without a square root.
        /// distanceSquared is lazy, so Min and ToList each evaluate it again; on a tie the first
        /// cell wins.
        /// </summary>
        private MultipictureCell GetNearestCell(float x, float y, MultipictureCell draggingCell,
            float draggingCellInitialX, float draggingCellInitialY)
        {
            var list = GetCells().ToList();

            var distanceSquared = list.Select(cell =>
            {
                float cx;
                float cy;
                if (cell == draggingCell)
                {
                    cx = draggingCellInitialX + cell.Width / 2f;
                    cy = draggingCellInitialY + cell.Height / 2f;
                }
                else
                {
                    cx = cell.GetX() + cell.Width / 2f;
                    cy = cell.GetY() + cell.Height / 2f;
                }
                return (x - cx) * (x - cx) + (y - cy) * (y - cy);
            });

            var minumumDistanceSquared = distanceSquared.Min();
            var minimumDistanceIndex = distanceSquared.ToList().IndexOf(minumumDistanceSquared);
            return list.ElementAt(minimumDistanceIndex);
        }

        /// <summary>
        /// Failures while reading the captured view are logged and treated as no captured cell.
        /// </summary>
        private MultipictureCell GetCapturedCell()
        {
            try
            {
                return _dragHelper?.CapturedView as MultipictureCell;
            }
            catch (Exception ex)
            {
                AndroidApplicationManager.Log?.LogError(ex,
                    "653D9645-7750-4A89-BE3B-152455B16D72", "Ошибка при перетаскивании ячейки");
            }


            return null;
        }

        private void RaiseCellsSwapped(int firstCellIndex, int secondCellIndex)
        {
            var e = new CellsSwappedEventArgs { FirstCellIndex = firstCellIndex, SecondCellIndex = secondCellIndex };
            CellsSwapped?.Invoke(this, e);
        }

        private void RaiseCellTapped(MultipictureCell sender)
        {
            CellTapped?.Invoke(sender, EventArgs.Empty);
        }

        private void RaiseCellLongPressed(MultipictureCell sender)
        {
            CellLongPressed?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the first cell whose bounds contain the point, otherwise the first cell; with no
        /// cells, First throws InvalidOperationException.
        /// </summary>
        private MultipictureCell GetNearestCell(float x, float y)
        {
            var list = GetCells().ToList();

            foreach (var cell in list)
            {
                var left = cell.GetX();
                var top = cell.GetY();
                var right = left + cell.Width;
                var bottom = top + cell.Height;
                var rect = new RectF(left, top, right, bottom);

                if (rect.Contains(x, y))
                    return cell;
            }

            return list.First();
        }
    }
}

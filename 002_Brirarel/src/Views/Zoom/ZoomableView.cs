using System;
using System.Drawing;
using Android.Views;
using Android.Widget;

namespace Brirarel.Views.Zoom
{
	/// <summary>
	/// Scales and moves a view inside its parent by pinching and dragging. The view is resized
	/// rather than stretched, so what it holds is laid out again at the new size. It never gets
	/// smaller than its initial size, and while it is larger than its parent it always covers it.
	/// </summary>
	public class ZoomableView : IZoomableView
	{
		private readonly View _view;
		private float _scale = 1;

		/// <param name="view">The view to scale, placed from the top left corner of a FrameLayout.</param>
		public ZoomableView(View view)
		{
			_view = view;
		}

		/// <summary>
		/// Raised with the new scale whenever it changes, and when the view is placed anew.
		/// </summary>
		public event Action<float> ScaleChanged;

		/// <summary>
		/// Setting the scale zooms about the middle of the parent.
		/// </summary>
		public float Scale
		{
			get => _scale;
			set => ApplyScale(value, ParentViewWidth / 2, ParentViewHeight / 2 - TopLeftCorner.Y);
		}

		public int MinScale => 1;

		public int MaxScale => 4;

		public float InitialWidth { get; private set; }

		public float InitialHeight { get; private set; }

		public float ParentViewWidth { get; private set; }

		public float ParentViewHeight { get; private set; }

		public int CurrentWidth { get; private set; }

		public int CurrentHeight { get; private set; }

		public PointF InitialTopLeftCorner => new PointF((ParentViewWidth - InitialWidth) / 2, (ParentViewHeight - InitialHeight) / 2);

		public PointF InitialBottomRightCorner => new PointF(InitialTopLeftCorner.X + InitialWidth, InitialTopLeftCorner.Y + InitialHeight);

		public PointF TopLeftCorner { get; private set; }

		public PointF BottomRightCorner => new PointF(TopLeftCorner.X + CurrentWidth, TopLeftCorner.Y + CurrentHeight);

		public PointF CurrentPosition => TopLeftCorner;

		public bool ZoomEnabled { get; set; } = true;

		public void SetSize(float width, float height)
		{
			CurrentWidth = (int)Math.Round(width);
			CurrentHeight = (int)Math.Round(height);
			_view.LayoutParameters = new FrameLayout.LayoutParams(CurrentWidth, CurrentHeight);
		}

		public void SetPosition(PointF position)
		{
			TopLeftCorner = position;
			_view.SetX(position.X);
			_view.SetY(position.Y);
		}

		/// <summary>
		/// Places the view at its initial size in the middle of the parent, unscaled.
		/// </summary>
		public void SetInitialParameters(float parentViewWidth, float parentViewHeight, float initialWidth, float initialHeight)
		{
			ParentViewWidth = parentViewWidth;
			ParentViewHeight = parentViewHeight;
			InitialWidth = initialWidth;
			InitialHeight = initialHeight;
			_scale = MinScale;
			SetSize(initialWidth, initialHeight);
			SetPosition(InitialTopLeftCorner);
			ScaleChanged?.Invoke(_scale);
		}

		/// <summary>
		/// One step of a pinch. The focus comes across from the parent's left and down from the
		/// view's top, as the touch listener gives it; that point of the view stays under the
		/// fingers. Ignored while zoom is off.
		/// </summary>
		public void ProcessScaleGesture(float focusX, float focusY, float scaleFactor)
		{
			if (!ZoomEnabled)
			{
				return;
			}

			ApplyScale(_scale * scaleFactor, focusX, focusY);
		}

		/// <summary>
		/// Drags the zoomed view by a scroll step (the distances the finger went back by); an
		/// unzoomed view stays where it is.
		/// </summary>
		public void ProcessScroll(float distanceX, float distanceY)
		{
			if (!ZoomEnabled || _scale <= MinScale)
			{
				return;
			}

			SetPosition(KeepInsideParent(TopLeftCorner.X - distanceX, TopLeftCorner.Y - distanceY));
		}

		private void ApplyScale(float scale, float focusX, float focusY)
		{
			if (InitialWidth <= 0 || InitialHeight <= 0)
			{
				return;
			}

			scale = Math.Max(MinScale, Math.Min(MaxScale, scale));
			var factor = scale / _scale;
			if (Math.Abs(factor - 1) < 0.0001f)
			{
				return;
			}

			// The focus point moves away from the corner by the factor, so the corner moves back by
			// what the point would have moved.
			var x = focusX - (focusX - TopLeftCorner.X) * factor;
			var y = TopLeftCorner.Y - focusY * (factor - 1);
			_scale = scale;
			SetSize(InitialWidth * scale, InitialHeight * scale);
			SetPosition(KeepInsideParent(x, y));
			ScaleChanged?.Invoke(_scale);
		}

		/// <summary>
		/// Centred along a side where the view is not larger than the parent; elsewhere no gap is
		/// left at either edge.
		/// </summary>
		private PointF KeepInsideParent(float x, float y)
		{
			return new PointF(KeepInside(x, CurrentWidth, ParentViewWidth), KeepInside(y, CurrentHeight, ParentViewHeight));
		}

		private static float KeepInside(float position, float size, float parentSize)
		{
			if (size <= parentSize)
			{
				return (parentSize - size) / 2;
			}

			return Math.Max(parentSize - size, Math.Min(0, position));
		}
	}
}

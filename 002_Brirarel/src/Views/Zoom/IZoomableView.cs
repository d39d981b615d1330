/*
 * Describes a view that can be scaled and moved inside a parent. It exposes its initial size and
 * corners, its current scale, size, corners and position, and the minimum and maximum scale.
 * SetInitialParameters supplies the parent and starting sizes, and SetSize and SetPosition then
 * change the current geometry.
 */
using System.Drawing;

namespace Brirarel.Views.Zoom
{
    public interface IZoomableView
    {
        float Scale { get; set; }
        int MinScale { get; }
        int MaxScale { get; }
        float InitialWidth { get; }
        float InitialHeight { get; }
        float ParentViewWidth { get; }
        float ParentViewHeight { get; }
        int CurrentWidth { get; }
        int CurrentHeight { get; }
        PointF InitialTopLeftCorner { get; }
        PointF InitialBottomRightCorner { get; }
        PointF TopLeftCorner { get; }
        PointF BottomRightCorner { get; }
        PointF CurrentPosition { get; }

        /// <summary>
        /// Активно ли приближение. Отключены, когда слишком близко приближен объект и нет смысла приближать.
        /// </summary>
        bool ZoomEnabled { get; set; }

        void SetSize(float width, float height);
        void SetPosition(PointF position);
        void SetInitialParameters(float parentViewWidth, float parentViewHeight, float initialWidth, float initialHeight);
    }
}

/*
 * Receives a tracked touch point's start as a MotionEvent, its moves as offsets, and its end.
 */
using System.Drawing;
using Android.Views;

namespace Brirarel.Models
{
    public interface ITouchListener
    {
        void TrackPointStartedMoving(MotionEvent e);
        void TrackPointMoved(Point offset);
        void TrackPointFinishedMoving();
    }
}

/*
 * Wraps a SurfaceView that listens to its own holder and re-exposes the drawing Surface through
 * three events, so rendering code can start, resize or stop. The Surface property is set before
 * the created and changed events fire, and cleared before the destroyed event, so handlers reading
 * it see the current value. Clear detaches the callback, after which no further events are raised.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Brirarel.UIControls.Containers
{
    public sealed class H264SurfaceView : SurfaceView, ISurfaceHolderCallback
    {
        public H264SurfaceView(Context c) : base(c)
        {
            Holder.AddCallback(this);
        }

        public event Action<Surface> SurfaceCreatedEvent;
        public event Action<Surface> SurfaceChangedEvent;
        public event Action SurfaceDestroyedEvent;

        public Surface Surface { get; set; }

        public void Clear()
        {
            Holder.RemoveCallback(this);
        }

        public void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height)
        {
            Surface = holder.Surface;
            RaiseSurfaceChangedEvent(Surface);
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            Surface = holder.Surface;
            RaiseSurfaceCreatedEvent(Surface);
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            Surface = null;
            RaiseSurfaceDestroyedEvent();
        }

        private void RaiseSurfaceCreatedEvent(Surface surface)
        {
            SurfaceCreatedEvent?.Invoke(surface);
        }

        private void RaiseSurfaceChangedEvent(Surface surface)
        {
            SurfaceChangedEvent?.Invoke(surface);
        }

        private void RaiseSurfaceDestroyedEvent()
        {
            SurfaceDestroyedEvent?.Invoke();
        }
    }
}

/*
 * Receives frames for scrollable multipicture cells. Start takes pairs of positions and channels
 * plus an fps value, UpdateVisibleInterval passes the visible index range, and Stop ends the work.
 * Events report frames, frame timeouts and lost connections.
 */
using System;
using System.Collections.Generic;
using Core.Helpers.Storage;

namespace Core.Helpers.ScrollableMultipicture {
  public interface IScrollableMultipictureFramesReceiver<TImage> {
    event EventHandler<FrameReceivedEventArgs<TImage>> FrameReceived;
    event EventHandler<Guid> NoFramesTimeoutExceeded;
    event EventHandler<Guid> ConnectionLost;

    void UpdateVisibleInterval(int firstVisibleIndex, int lastVisibleIndex);
    void Start(IEnumerable<KeyValuePair<int, Channel>> positionToCameraPairs, int fps);
    void Stop();
  }
}

/*
 * Contract for a native multipicture view that pages follow through IPageLifecycleAware. It checks
 * whether it can display a grid view, creates its Forms view and switches views. It opens channels
 * or the archive, either full screen or in a cell. Its event reports a cell index and a camera id.
 */
using System;
using Core.Helpers.Storage;
using Prism.AppModel;
using Xamarin.Forms;

namespace Core.Helpers.NativeMultipictureCompatibility {
  public interface IMultipictureNativeView : IPageLifecycleAware {
    event EventHandler<(int cellIndex, Guid cameraId)> ChangeCameraForPositionRequested;


    bool CanDisplayView(GridView view);

    View CreateFormsView();

    void ChangeView(GridView view, bool isTabbedViewRenderingCompleted = true);
    void OpenChannelInFullScreen(Guid channelId);
    void OpenChannelInCell(Guid cameraId, int cellIndex);
    void OpenArchiveInFullScreen(Guid serverId, Guid channelId, DateTime timestamp);
  }
}

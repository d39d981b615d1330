/*
 * Manages the connection to the current server. It connects and loads the server's configuration
 * under a cancellation token, loads profiles, attaches the smart assistant, and subscribes or
 * unsubscribes the server for push. ConnectedServerChanged reports a new server. The three Open
 * methods sit beside three Requested events that carry the same arguments, for a camera full
 * screen, the archive full screen, or a camera in a cell.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Core.Helpers.Profiles;
using Core.Helpers.PushNotification;
using Core.Helpers.Storage;

namespace Core.Helpers.Network {
  public interface IConnectionServerManager {
    IServer CurrentServer { get; set; }
    event EventHandler<IServer> ConnectedServerChanged;
    Task ConnectToServerAndLoadConfigAsync(IServer server, CancellationToken cancellationToken);
    Task<IEnumerable<Profile>> LoadProfilesAsync(IServer server);

    void AttachSmartAssistant(IServer server);
    Task<PushSubscriptionCommandResult> SubscribeServerToPushAsync(IServer server);
    Task<PushSubscriptionCommandResult> UnsubscribeServerToPushAsync(IServer server);

    event EventHandler<Guid> OpenCameraRequested;
    event EventHandler<(Guid serverId, Guid channelId, DateTime timestamp)> OpenArchiveInFullScreenRequested;
    event EventHandler<(Guid cameraId, int cellIndex)> OpenCameraInCellRequested;
    void OpenCameraInFullScreen(Guid cameraId);
    void OpenArchiveInFullScreen(Guid serverId, Guid channelId, DateTime timestamp);
    void OpenCameraInCell(Guid cameraId, int cellIndex);
  }
}

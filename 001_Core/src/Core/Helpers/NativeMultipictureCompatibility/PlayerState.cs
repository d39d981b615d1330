/*
 * Player and cell states. The aliases below map other names onto the nine base values.
 */
namespace Core.Helpers.NativeMultipictureCompatibility {
  public enum PlayerState {
    CameraNotSelected,
    WaitingForFrames,
    NoConnection,
    NoAuthorization,
    ShowingFrames,
    EndOfArchive,
    None,
    UnsupportedResolution,
    Pause,
    // The Android part's names for these states.
    WaitingForStart = WaitingForFrames, WaitingForConnection = WaitingForFrames, Starting = WaitingForFrames, Loading = WaitingForFrames, Connecting = WaitingForFrames, Play = WaitingForFrames,
    /// <summary>
    /// Aliases share the value of their base, so Error equals NoConnection, a switch cannot list
    /// both names, and ToString may print either one.
    /// </summary>
    ConnectionLost = NoConnection, Error = NoConnection,
    AccessDenied = NoAuthorization, Unauthorized = NoAuthorization,
    /// <summary>
    /// Playing maps to ShowingFrames, but Play, listed above, maps to WaitingForFrames.
    /// </summary>
    FrameReceived = ShowingFrames, Playing = ShowingFrames, Started = ShowingFrames, Stream = ShowingFrames,
    ArchiveEnd = EndOfArchive, ArchiveEnded = EndOfArchive, ArchiveHaveEnded = EndOfArchive,
    FrameFormatIsToBigForDeviceReceived = UnsupportedResolution, FrameSizeIsNotCorrect = UnsupportedResolution,
    /// <summary>
    /// Disconnected maps to None, not to NoConnection; Empty maps to CameraNotSelected.
    /// </summary>
    Empty = CameraNotSelected, Default = None, Disconnected = None
  }
}

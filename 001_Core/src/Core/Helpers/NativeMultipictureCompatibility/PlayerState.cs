namespace Core.Helpers.NativeMultipictureCompatibility {
  /// <summary>
  /// What a player cell currently shows.
  /// </summary>
  public enum PlayerState {
    CameraNotSelected,
    WaitingForFrames,
    NoConnection,
    NoAuthorization,
    ShowingFrames,
    EndOfArchive,
    None,
    UnsupportedResolution
  }
}

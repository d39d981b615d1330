using System.Runtime.Serialization;

namespace Core.Helpers.PushNotification {
  /// <summary>
  /// EnumMember values are the serialized names.
  /// </summary>
  public enum NotificationType {
    [EnumMember(Value = "CctvServer")] CctvServer,
    [EnumMember(Value = "Broadcast")] Broadcast,
    // The Android part's names for the two.
    CctvNotification = CctvServer, BroadcastNotification = Broadcast
  }
}

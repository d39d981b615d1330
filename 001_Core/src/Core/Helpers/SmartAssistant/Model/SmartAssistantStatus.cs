namespace Core.Helpers.SmartAssistant.Model {
  /// <summary>
  /// Assistant states.
  /// </summary>
  public enum SmartAssistantStatus {
    Standby,
    Processing,
    Speak,
    Listening,
    Error,
    SilenceMode
  }
}

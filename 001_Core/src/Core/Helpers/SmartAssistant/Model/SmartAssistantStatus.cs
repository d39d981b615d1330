/*
 * Smart assistant states. Speaking is an alias of Speak, so Listening follows it with the value 3.
 */
namespace Core.Helpers.SmartAssistant.Model {
  public enum SmartAssistantStatus {
    Standby,
    Processing,
    Speak,
    Speaking = Speak,
    Listening,
    Error,
    SilenceMode
  }
}

/*
 * Who wrote a chat message: the assistant or the user.
 */
namespace Core.Helpers.SmartAssistant.Communication {
  public enum MessageAuthor {
    Assistant,
    User
  }
}

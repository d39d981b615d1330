/*
 * Locale codes in language-region form for Russian and English speech.
 */
namespace Core.Helpers.SmartAssistant.SpeechKit {
  public static class SpeechLocales {
    public const string Russian = "ru-RU";
    public const string English = "en-US";
  }
}

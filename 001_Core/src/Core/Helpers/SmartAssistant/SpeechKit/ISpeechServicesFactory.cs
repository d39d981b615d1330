/*
 * Creates a speech recognizer or a speech synthesizer, each from a service key string.
 */
using Core.Helpers.SmartAssistant.SpeechKit.SpeechRecognition;
using Core.Helpers.SmartAssistant.SpeechKit.SpeechSynthesis;

namespace Core.Helpers.SmartAssistant.SpeechKit {
  public interface ISpeechServicesFactory {
    ISpeechRecognizer GetSpeechRecognizer(string serviceKey);
    ISpeechSynthesizer GetSpeechSynthesizer(string serviceKey);
  }
}

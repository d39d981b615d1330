/*
 * Disposable continuous speech recognizer. Start returns a bool, and stop ends recognition. Events
 * carry the recognizing text, the completed text and connection errors.
 */
using System;
using System.Threading.Tasks;

namespace Core.Helpers.SmartAssistant.SpeechKit.SpeechRecognition {
  public interface ISpeechRecognizer : IDisposable {
    event Action<string> RecognitionCompleted;
    event Action ErrorRecognitionConnecting;
    event Action<string> Recognizing;
    Task<bool> StartContinuousRecognitionAsync();
    Task StopContinuousRecognitionAsync();
  }
}

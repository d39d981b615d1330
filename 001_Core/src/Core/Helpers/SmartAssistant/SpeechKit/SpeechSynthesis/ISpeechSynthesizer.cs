/*
 * Disposable speaker of chat messages that can be stopped, and reports finished messages through
 * SpeakingCompleted.
 */
using System;
using System.Threading.Tasks;
using Core.Helpers.SmartAssistant.Chat;

namespace Core.Helpers.SmartAssistant.SpeechKit.SpeechSynthesis {
  public interface ISpeechSynthesizer : IDisposable {
    event EventHandler<MessageVm> SpeakingCompleted;
    Task SpeakMessageAsync(MessageVm message);
    Task StopSpeakingAsync();
  }
}

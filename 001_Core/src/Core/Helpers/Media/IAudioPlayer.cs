/*
 * Disposable player that plays audio bytes asynchronously and takes a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Helpers.Media {
  public interface IAudioPlayer : IDisposable {
    Task PlayAsync(byte[] audioData, CancellationToken cancellationToken);
  }
}

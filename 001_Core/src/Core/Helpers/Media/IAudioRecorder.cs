/*
 * Disposable recorder. It is initialised with a sample rate and a buffer size, started, read in
 * chunks into a caller's buffer, and stopped.
 */
using System;
using System.Threading.Tasks;

namespace Core.Helpers.Media {
  public interface IAudioRecorder : IDisposable {
    Task StartRecordingAsync();
    void Init(int sampleRateInHz, int bufferSize);
    Task<int> ReadAudioChunkAsync(byte[] buffer, int offset, int chunkLength);
    Task StopRecordingAsync();
  }
}

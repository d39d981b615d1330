/*
 * Factory that hands out an audio player and an audio recorder.
 */
namespace Core.Helpers.Media {
  public interface IMediaResourcesFactory {
    IAudioPlayer GetAudioPlayer();
    IAudioRecorder GetAudioRecorder();
  }
}

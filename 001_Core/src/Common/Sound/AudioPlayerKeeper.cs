/*
 * Wraps one AudioPlayer behind a single lock. On each frame it reconfigures the player through the
 * factory when the frame's format differs from the player's, makes sure playback is running, and
 * then enqueues the frame.
 */
namespace Common.Sound
{
	using Util;
	using Helpers;

	public class AudioPlayerKeeper
	{
		private readonly AudioPlayer _audioPlayer;
		private readonly IAudioPlayerConfigFactory _configFactory;
		private readonly object _lockObj = new object();

		public float Volume
		{
			get
			{
				lock (_lockObj)
				{
					// Returns 0 when no player was supplied.
					return _audioPlayer?.GetVolume() ?? 0.0f;
				}
			}
			set
			{
				lock (_lockObj)
				{
					_audioPlayer?.SetVolume(value);
				}
			}
		}
		
		public AudioPlayerKeeper(AudioPlayer audioPlayer, IAudioPlayerConfigFactory configFactory)
		{
			_audioPlayer = audioPlayer;
			_configFactory = configFactory;
		}

		public void EnqueueAudioFrame(RawFrame audioFrame, AudioFrameInfo audioFrameInfo)
		{
			lock (_lockObj)
			{
				ReconfigurePlayerIfNeeded(audioFrameInfo);

				_audioPlayer.EnqueueAudioFrame(audioFrame);
			}
		}

		public void StopPlayer()
		{
			lock (_lockObj)
			{
				_audioPlayer.Stop();
				_audioPlayer.Dispose();
			}
		}

		/// <summary>
		/// Stop must come before Configure, because Configure throws while playing. After
		/// StopPlayer, Dispose leaves the format Unknown, so the next frame reconfigures the player
		/// and restarts it. Play returns early when the player is already started.
		/// </summary>
		private void ReconfigurePlayerIfNeeded(AudioFrameInfo audioFrameInfo)
		{
			if (_audioPlayer.AudioFormat != audioFrameInfo.AudioFormat)
			{
				_audioPlayer.Stop();
				var config = _configFactory.CreateConfig(audioFrameInfo);
				_audioPlayer.Configure(config);
			}

			_audioPlayer.Play();
		}
	}
}

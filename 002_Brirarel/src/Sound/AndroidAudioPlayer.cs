/*
 * Plays 16-bit mono PCM through an Android AudioTrack in streaming mode. Configuration builds the
 * track at the base class's SampleRate. Play starts a worker thread that pulls frames from
 * SoundPacketAccumulator and writes them to the track, sleeping briefly when none are ready. Stop
 * and dispose set the shared volatile _terminated flag to end that loop, and a thread identity
 * check lets a replaced worker exit. Volume is cached in _volumeValue and applied whenever a track
 * is created.
 */
using Android.Media;
using Common.Helpers;
using Common.Sound;
using Manager;
using System;
using System.Threading;
using AudioFormat = Android.Media.AudioFormat;

namespace Brirarel.Sound
{
	/// <summary>
	/// Класс для воспроизведения аудио PCM на Android платформе
	/// </summary>
	public class AndroidAudioPlayer : AudioPlayer
	{
		private const float MinVolumeValue = 0.0f;
		private const float MaxVolumeValue = 1.0f;

		private Thread _audioPlayerThread;
		private volatile bool _terminated;

		/// <summary>
		/// Size of the track's stream buffer; at 8000 Hz, 16-bit mono takes 2 bytes a sample, so
		/// 4096 bytes hold 2048 samples, about 256 ms.
		/// </summary>
		private const int AudioTrackBufferSize = 4096;
		private float _volumeValue;
		private AudioTrack _audioTrack;

		public AndroidAudioPlayer()
		{
			// Starts as terminated so the first TryPlayInternal creates the worker thread, and at
			// zero volume, which CreateAudiotrack applies until SetVolume is called.
			_terminated = true;
			_volumeValue = MinVolumeValue;
		}

		protected override bool TryConfigureInternal()
		{
			try
			{
				//Если громкость вне диапазона [0.0; 1.0],
				//то устанавливаем громкость на
				//минимальное значение
				if (_volumeValue < MinVolumeValue || _volumeValue > MaxVolumeValue)
				{
					SetVolume(MinVolumeValue);
				}

				//Создаем экземпляр AudioTrack
				CreateAudiotrack();
				return true;
			}
			catch (Exception ex)
			{
				AndroidApplicationManager.Log.LogError(ex, "B4C01A37-0339-4912-9722-369EF799EB90", "Ошибка конфигурирования аудиоплейера");
				return false;
			}
		}

		protected override bool TryPlayInternal()
		{
			try
			{
				// A new worker is made only on first play or after stop or dispose; a running one
				// is kept and only the track is resumed.
				if (_terminated)
				{
					_audioPlayerThread = new Thread(AudioPlayerThreadWorkFunc);
					_terminated = false;
					_audioPlayerThread.Start();
				}

				_audioTrack.Play();
				return true;
			}
			catch (Exception ex)
			{
				AndroidApplicationManager.Log.LogError(ex, "D7842884-4A35-4784-BA90-2D73AAF92C86", "Play");
				return false;
			}
		}

		protected override void StopInternal()
		{
			_terminated = true;
			_audioTrack?.Stop();
		}

		protected override void PauseInternal()
		{
			_audioTrack?.Pause();
		}

		public override void SetVolume(float volume)
		{
			_volumeValue = volume;
			var status = _audioTrack.SetVolume(volume);
			if (status != TrackStatus.Ok)
			{
				AndroidApplicationManager.Log.LogError("d0e703f5-4114-4bc9-b71c-8f8fee9d6f22", $"{status} = status");
			}
		}

		public override float GetVolume()
		{
			return _volumeValue;
		}

		protected override void DisposeInternal()
		{
			try
			{
				_terminated = true;
				if (_audioTrack == null)
					return;

				_audioTrack.Stop();
				_audioTrack.Release();
				_audioTrack = null;
			}
			catch (Exception ex)
			{
				AndroidApplicationManager.Log.LogError(ex, "3FDC47E0-E329-4BE3-9958-097B6DE0F1AB", "Очистка ресурсов аудиоплейера");
			}
		}

		private void AudioPlayerThreadWorkFunc()
		{
			// Ends on the flag, or when a later play has put a new thread in _audioPlayerThread:
			// after stop then play, an old worker still sleeping sees _terminated false again, but
			// no longer matches and exits, so only one thread writes to the track.
			while (!_terminated && Volatile.Read(ref _audioPlayerThread) == Thread.CurrentThread)
			{
				try
				{
					if (SoundPacketAccumulator.TryGetSoundPacket(out var soundFrame))
					{
						ProcessSoundFrame(soundFrame);
					}
					else
					{
						Thread.Sleep(50);
					}
				}
				catch (Exception ex)
				{
					AndroidApplicationManager.Log.LogError(ex, "5C6D7826-3FD8-4A3A-A0B0-3FF69ECDE752", "Обработка звукового кадра");
				}
			}
		}

		private void ProcessSoundFrame(RawFrame soundFrame)
		{
			try
			{
				WriteAudioData(soundFrame);
			}
			catch (Exception ex)
			{
				AndroidApplicationManager.Log.LogError(ex, "6cd68fb9-ca49-4fac-a4d4-2fd1c0311657", "Проигрывание звука");
			}
		}

		private void StartAudioTrackIfNeeded()
		{
			if (!IsStarted)
			{
				Play();
			}
		}

		private void WriteAudioData(RawFrame audioData)
		{
			StartAudioTrackIfNeeded();
			var res = _audioTrack.Write(audioData.Data.Buffer, audioData.Data.BeginOffset, audioData.Data.Length);
			// Non-negative results are bytes written and pass; the three error codes become
			// exceptions, which ProcessSoundFrame logs.
			switch (res)
			{
				case (int)TrackStatus.Error:
					throw new Exception($"Audiotrack error");
				case (int)TrackStatus.ErrorBadValue:
					throw new Exception($"Audiotrack error: bad value");
				case (int)TrackStatus.ErrorInvalidOperation:
					throw new Exception($"Audiotrack error: invalid operation");
			}
		}

		private void CreateAudiotrack()
		{
			var attributes = new AudioAttributes.Builder()
			.SetUsage(AudioUsageKind.Media)
			.SetContentType(AudioContentType.Music)
			.Build();

			var audioFormat = new AudioFormat.Builder()
			.SetEncoding(Encoding.Pcm16bit)
			.SetSampleRate(SampleRate)
			.SetChannelMask(ChannelOut.Mono)
			.SetChannelIndexMask(1)
			.Build();

			_audioTrack = new AudioTrack.Builder()
				.SetAudioAttributes(attributes)
				.SetAudioFormat(audioFormat)
				.SetBufferSizeInBytes(AudioTrackBufferSize)
				.SetTransferMode(AudioTrackMode.Stream)
				.Build();

			var status = _audioTrack.SetVolume(_volumeValue);
			if (status != TrackStatus.Ok)
			{
				AndroidApplicationManager.Log.LogError(new Exception(), "e6f32f4f-5159-4b60-baa5-d4f8fa3ac207", $"{status} = status");
			}
		}
	}
}

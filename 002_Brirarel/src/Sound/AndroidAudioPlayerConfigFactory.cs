/*
 * Builds the AudioPlayerConfig for a stream by pairing a SoundPacketAccumulator with the decoding
 * strategy that matches the stream's audio format.
 */
using Common.Helpers;
using Common.Sound;
using Common.Sound.G711A;
using Common.Sound.G711U;
using Common.Sound.G726;
using Common.Util;
using System;

namespace Brirarel.Sound
{
	/// <summary>
	/// Фабрика конфигураций аудиоплееров для Android
	/// </summary>
	public class AndroidAudioPlayerConfigFactory : IAudioPlayerConfigFactory
	{
		public AudioPlayerConfig CreateConfig(AudioFrameInfo audioFrameInfo)
		{
			var accumulator = CreateSoundPacketAccumulator(audioFrameInfo);
			var decodingStrategy = CreateDecodingStrategy(audioFrameInfo);

			return new AudioPlayerConfig(accumulator, decodingStrategy, audioFrameInfo);
		}

		/// <summary>
		/// Handles AAC, G711A, G726 and G711U; any other format throws NotImplementedException with
		/// the format's name, and the AAC strategy throws InvalidOperationException if its decoder
		/// does not start.
		/// </summary>
		private BaseDecodingStrategy CreateDecodingStrategy(AudioFrameInfo audioFrameInfo)
		{
			var format = audioFrameInfo.AudioFormat;
			switch (format)
			{
				case AudioFormat.Aac:
					return new AacDecodingStrategy(audioFrameInfo);

				case AudioFormat.G711A:
					return new ALawDecodingStrategy();

				case AudioFormat.G726:
					return new AndroidG726DecodingStrategy(audioFrameInfo);

				case AudioFormat.G711U:
					return new MuLawDecodingStrategy();

				default:
					throw new NotImplementedException(format.ToString());
			}
		}

		private SoundPacketAccumulator CreateSoundPacketAccumulator(AudioFrameInfo audioFrameInfo)
		{
			var format = audioFrameInfo.AudioFormat;
			switch (format)
			{
				// Every format gets the same accumulator, sized by sample rate and bits per
				// sample.
				default:
					return new SoundPacketAccumulator(
						audioFrameInfo.SamplesPerSec,
						audioFrameInfo.BitsPerSample
					);
			}
		}
	}
}

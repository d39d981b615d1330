/*
 * Plays AAC by decoding it to PCM ahead of the player it extends. Queued AAC frames go to an
 * AacDecoder, and each decoded buffer is wrapped in a RawFrame and put into SoundPacketAccumulator
 * for the base playback thread. The decoder is made in TryConfigureInternal, which must run before
 * the other members. Stop halts the decoder before the track.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Common;
using Common.Helpers;
using Common.Util;
using Manager;
using System;

namespace Brirarel.Sound
{
	public class AndroidAacAudioPlayer : AndroidAudioPlayer
	{
		private AacDecoder _aacDecoder;

		public override void EnqueueAudioFrame(RawFrame audioFrame)
		{
			_aacDecoder.EnqueueAudioFrame(audioFrame);
		}

		protected override void StopInternal()
		{
			_aacDecoder.StopDecoder();
			base.StopInternal();
		}

		protected override bool TryPlayInternal()
		{
			try
			{
				// AacDecoder.Start logs and swallows its own errors, leaving Started false, so
				// play retries a start that failed or that follows StopDecoder.
				if (!_aacDecoder.Started)
				{
					_aacDecoder.Start();
				}

				return base.TryPlayInternal();
			}
			catch (Exception ex)
			{
				AndroidApplicationManager.Log.LogError(ex, "29F6208B-BC5F-4DE6-9AEC-0EB80DA2C515", "Play");
				return false;
			}
		}

		protected override bool TryConfigureInternal()
		{
			try
			{
				var decoderInitInfo = new AacDecoderInitInfo(
					AudioFrameInfo.SamplesPerSec,
					MediaCodecProfileType.Aacobjectlc,
					AudioFrameInfo.Channels);

				_aacDecoder = new AacDecoder(decoderInitInfo);
				_aacDecoder.AudioFrameDecoded += AacDecoderOnAudioFrameDecoded;
				_aacDecoder.Start();

				return base.TryConfigureInternal();
			}
			catch (Exception ex)
			{
				AndroidApplicationManager.Log.LogError(ex, "C01FE4EA-2389-45E7-B72D-B39E9D067FB4", "Ошибка конфигурирования аудиоплейера");
				return false;
			}
		}

		protected override void DisposeInternal()
		{
			_aacDecoder.StopDecoder();
			_aacDecoder.Release();
			_aacDecoder.AudioFrameDecoded -= AacDecoderOnAudioFrameDecoded;
			base.DisposeInternal();
		}

		private void AacDecoderOnAudioFrameDecoded(byte[] bytes)
		{
			var rawFrame = new RawFrame(
				new ByteDataChunk(bytes),
				"audio, aac",
				DateTime.Now,
				DateTime.Now);

			SoundPacketAccumulator.PutAudioFrame(rawFrame);
		}
	}
}

using Android.Media;
using Common.Helpers;
using Common.Sound;
using Common.Util;
using Manager;
using System;
using System.IO;
using System.Threading;

namespace Brirarel.Sound
{
	/// <summary>
	/// Стратегия декодирования AAC пакетов
	/// </summary>
	public class AacDecodingStrategy : BaseDecodingStrategy
	{
		/// <summary>
		/// Turns the asynchronous decoder into a blocking call: DecodeTo waits until a decoded
		/// frame arrives.
		/// </summary>
		private readonly AacDecoder _decoder;
		private byte[] _decodedData;
		private readonly ManualResetEvent _manualResetEvent;

		public AacDecodingStrategy(AudioFrameInfo audioFrameInfo)
		{
			_manualResetEvent = new ManualResetEvent(false);

			//Собираем данные для инициализации декодера из полученных данных о потоке AAC
			var decoderInitInfo = new AacDecoderInitInfo(
				audioFrameInfo.SamplesPerSec,
				MediaCodecProfileType.Aacobjectlc,
				audioFrameInfo.Channels);

			// The profile is always AAC-LC; rate and channels come from the stream info.
			_decoder = new AacDecoder(decoderInitInfo);
			_decoder.AudioFrameDecoded += AacDecoderOnAudioFrameDecoded;
			_decoder.Start();

			// A decoder that failed to start never gives output, so no strategy is made with it.
			if (!_decoder.Started)
			{
				_decoder.Release();
				throw new InvalidOperationException("Не удалось запустить AAC декодер");
			}
		}

		public override void Dispose()
		{
			_decoder.StopDecoder();
			_decoder.Release();
			_manualResetEvent.Dispose();
		}

		/// <summary>
		/// Обработчик декодирования фрейма
		/// </summary>
		protected override void DecodeTo(byte[] data, Stream outputStream)
		{
			//Отправляем фрейм в очередь на декодирование
			_decoder.EnqueueAudioFrame(new RawFrame(
				new ByteDataChunk(data),
				"audio, aac",
				DateTime.Now,
				DateTime.Now));

			//Ждем, пока данные не примут вид PCM и
			//записываем их в выходной поток
			try
			{
				// Blocks with no timeout; if no output is ever decoded this call never returns.
				_manualResetEvent.WaitOne();
				// Writes the latest decoded buffer, which may come from a different input frame
				// than the one just enqueued.
				outputStream.Write(_decodedData, 0, _decodedData.Length);
				// Reset after writing so the next call waits for fresh output.
				_manualResetEvent.Reset();
			}
			catch (ObjectDisposedException ex)
			{
				AndroidApplicationManager.Log.LogError(ex, "01C99750-2463-4085-BFFE-47CD548CB333", "");
			}
		}

		/// <summary>
		/// Обработчик события декодирования аудио фрейма
		/// </summary>
		private void AacDecoderOnAudioFrameDecoded(byte[] decodedData)
		{
			try
			{
				if (decodedData == null)
					return;

				//Сохраняем данные
				_decodedData = decodedData;
				//А также выпускаем семафор, чтобы произошла запись данных
				_manualResetEvent.Set();
			}
			catch (ObjectDisposedException ex)
			{
				AndroidApplicationManager.Log.LogError(ex, "01C99750-2463-4085-BFFE-47CD548CB333", "");
			}
		}
	}
}

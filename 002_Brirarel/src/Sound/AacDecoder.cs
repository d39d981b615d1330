using System;
using System.Collections.Generic;
using System.Threading;
using Android.Media;
using Android.Util;
using Common.Helpers;
using Common.Util;
using Java.Nio;
using Manager;

namespace Brirarel.Sound
{
	/// <summary>
	/// Класс для декодирования аудио в формате AAC в формат PCM ADTC при помощи API MediaCodec пост API 16
	/// </summary>
	public class AacDecoder
	{
		/// <summary>
		/// True only after Start completed without an exception.
		/// </summary>
		public bool Started { get; private set; }

		private readonly AacDecoderInitInfo _decoderInitInfo;
		private readonly MediaCodec _codec;
		private MediaFormat _audioFormat;
		private ByteBuffer[] _inputBuffers;
		private ByteBuffer[] _outputBuffers;

		/// <summary>
		/// Поток, в котором производится декодирование
		/// </summary>
		private Thread _decoderThread;
		private volatile bool _terminated;

		/// <summary>
		/// Очередь с данными аудиопакетов AAC
		/// </summary>
		private readonly DataQueue<RawFrame> _audioFramesQueue = new DataQueue<RawFrame>(1000, false, false);

		private static readonly string Tag = typeof(AacDecoder).Name;

		private readonly MediaCodec.BufferInfo _bufferInfo = new MediaCodec.BufferInfo();
		/// <summary>
		/// Maps a sample rate to its 4-bit index in the AAC AudioSpecificConfig; rates not listed
		/// are rejected.
		/// </summary>
		private static readonly Dictionary<int, int> FrequencyIndexes = new Dictionary<int, int>
		{
			{ 96000, 0 },
			{ 88200, 1 },
			{ 64000, 2 },
			{ 48000, 3 },
			{ 44100, 4 },
			{ 32000, 5 },
			{ 24000, 6 },
			{ 22050, 7 },
			{ 16000, 8 },
			{ 12000, 9 },
			{ 11025, 10 },
			{ 8000, 11 },
			{ 7350, 12 }
		};

		//Таймауты для ресурсов декодера
		private static readonly int DequeueInputBufferTimeoutUs = 1000;
		/// <summary>
		/// Таймаут ожидания заполнения очереди на декодирование в мс
		/// </summary>
		private static readonly int DequeueFrameQueueTimeoutMs = 500;
		/// <summary>
		/// Событие отправки декодированного фрейма
		/// </summary>
		public event Action<byte[]> AudioFrameDecoded;

		public AacDecoder(AacDecoderInitInfo decoderInitInfo)
		{
			_decoderInitInfo = decoderInitInfo;
			//Создаем декодер аудиоданных на основе фабрики по указанному MIME типу
			_codec = MediaCodec.CreateDecoderByType(MediaFormat.MimetypeAudioAac);
		}

		/// <summary>
		/// Инициализирует и запускает аудиодекодер
		/// </summary>
		public void Start()
		{
			// Start swallows every exception and logs it, so callers must check Started to learn
			// whether it worked.
			try
			{
				//Конфигурируем декодер
				ConfigureCodec();

				//И запускаем
				_codec.Start();

				//Инициализируем входные буферы
				_inputBuffers = _codec.GetInputBuffers();
				_outputBuffers = _codec.GetOutputBuffers();

				//Запускаем рабочий поток декодера
				_terminated = false;
				// A new worker thread is created on each successful Start.
				_decoderThread = new Thread(DecoderThreadWorkFunc);
				_decoderThread.Start();

				Started = true;
			}
			catch (ArgumentException ex)
			{
				AndroidApplicationManager.Log.LogError(ex, "C1A7B38D-1F82-43ED-AB58-D7307B7F7D0B", "Ошибка инициализации AAC декодера");
				Log.Debug(Tag, $"Exception: {ex.Message}");
			}
			catch (Exception ex)
			{
				AndroidApplicationManager.Log.LogError(ex, "76DE7916-A1FF-4A0C-ACD9-32A5CD28BB04", "Ошибка инициализации AAC декодера");
				Log.Debug(Tag, $"Exception: {ex.Message}");
			}
		}

		public void StopDecoder()
		{
			// The worker loop checks this flag, so it ends after its current pass.
			_terminated = true;
			_decoderThread?.Join();
			_codec.Stop();
			Started = false;
		}

		/// <summary>
		/// Frees the codec for good, once the decoder is no longer used.
		/// </summary>
		public void Release()
		{
			_codec.Release();
		}

		/// <summary>
		/// Добавляет фрейм с аудиоданными в очередь на декодирование
		/// </summary>
		public void EnqueueAudioFrame(RawFrame audioFrame)
		{
			_audioFramesQueue.Enqueue(audioFrame);
		}

		/// <summary>
		/// Конфигурация аудиодекодера
		/// </summary>
		private void ConfigureCodec()
		{
			_audioFormat = CreateAudioFormat(_decoderInitInfo);
			_codec.Configure(_audioFormat, null, null, 0);
		}

		private static MediaFormat CreateAudioFormat(AacDecoderInitInfo decoderInitInfo)
		{
			var audioFormat = new MediaFormat();

			audioFormat.SetInteger(MediaFormat.KeySampleRate, decoderInitInfo.SampleRate);
			audioFormat.SetInteger(MediaFormat.KeyChannelCount, decoderInitInfo.NumberOfChannels);
			audioFormat.SetString(MediaFormat.KeyMime, MediaFormat.MimetypeAudioAac);

			var csdBuff = CreateCodecSpecificData(decoderInitInfo);
			// MediaCodec needs the AudioSpecificConfig as "csd-0" to decode raw AAC frames without
			// ADTS headers.
			audioFormat.SetByteBuffer("csd-0", csdBuff);

			return audioFormat;
		}

		private static ByteBuffer CreateCodecSpecificData(AacDecoderInitInfo decoderInitInfo)
		{
			if (!FrequencyIndexes.TryGetValue(decoderInitInfo.SampleRate, out var sampleRateIndex))
			{
				throw new ArgumentException($"Недопустимая частота дискретизации {decoderInitInfo.SampleRate}");
			}

			// Two bytes: 5 bits object type, 4 bits frequency index, 4 bits channel count, 3 zero
			// bits. For AAC-LC (2) at 44100 Hz (index 4), mono: 0x12, 0x08.
			var csdBuff = ByteBuffer.Allocate(2);
			// The frequency index is split: its top three bits end this byte.
			csdBuff.Put(0, (sbyte)((int)decoderInitInfo.AacProfile << 3 | sampleRateIndex >> 1));
			// The lowest bit of the index opens the second byte, followed by the channel count.
			csdBuff.Put(1, (sbyte)((sampleRateIndex & 1) << 7 | decoderInitInfo.NumberOfChannels << 3));
			return csdBuff;
		}

		private void DecoderThreadWorkFunc()
		{
			// Input and output are serviced in turn on one thread; exceptions are logged and the
			// loop carries on.
			while (!_terminated)
			{
				try
				{
					//Отправляем данные на декодирование
					ProcessInputBuffers();

					//Получаем декодированные данные
					ProcessOutputBuffers();
				}
				catch (Exception e)
				{
					AndroidApplicationManager.Log.LogError(e, "ADF4ACAC-2728-4F94-89E0-AE119E7652C8", "Поток декодирования AAC");
					Log.Debug(Tag, $"Exception: {e.Message}");
				}
			}
		}

		private void ProcessInputBuffers()
		{
			var inputBufferIndex = -1;
			try
			{
				// Waits up to 1 ms for a free input buffer; a negative index means none is free.
				inputBufferIndex = _codec.DequeueInputBuffer(DequeueInputBufferTimeoutUs);
			}
			catch (Exception e)
			{
				AndroidApplicationManager.Log.LogError(e, "71876624-50BC-4ECE-84C7-55C275C053CB", "Извлечение входного буффера");
				Log.Debug(Tag, $"Exception: {e.Message}");
			}

			if (inputBufferIndex >= 0)
			{
				PutDataInInputBuffer(inputBufferIndex);
			}
		}

		private void ProcessOutputBuffers()
		{
			try
			{
				var outputBufferStatus = GetOutputBufferStatus();
				// Negative results are status codes; any non-negative value is a buffer index.
				switch ((int)outputBufferStatus)
				{
					case (int)MediaCodecInfoState.OutputBuffersChanged:
						// Output buffers are fetched at start and again on this notice.
						_outputBuffers = _codec.GetOutputBuffers();
						break;
					case (int)MediaCodecInfoState.OutputFormatChanged:
						break;
					case (int)MediaCodecInfoState.TryAgainLater:
						// Brief sleep so the loop does not spin while the codec has no output.
						Thread.Sleep(5);
						break;
					default:
						ProcessOutputBufferData((int)outputBufferStatus);
						break;
				}
			}
			catch (Exception ex)
			{
				AndroidApplicationManager.Log.LogError(ex, "15D6D0C6-0D0E-4007-829D-AEF1654AFEC2", "Извлечение выходного буффера");
			}
		}

		private void ProcessOutputBufferData(int outputBufferIndex)
		{
			var decodedBytes = GetDecodedDataFromOutputBuffer(outputBufferIndex);
			RaiseAudioFrameDecoded(decodedBytes);
		}

		private byte[] GetDecodedDataFromOutputBuffer(int outputBufferIndex)
		{
			var outputBuffer = _outputBuffers[outputBufferIndex];
			var offset = _bufferInfo.Offset;
			var size = _bufferInfo.Size;

			var pcmBuff = new byte[size];
			outputBuffer.Position(_bufferInfo.Offset);
			outputBuffer.Limit(offset + size);
			outputBuffer.Get(pcmBuff); //Копируем выходные данные в выходной поток

			// The buffer must go back to the codec or it runs out of output buffers.
			_codec.ReleaseOutputBuffer(outputBufferIndex, false);

			return pcmBuff;
		}

		private void PutDataInInputBuffer(int inputBufferIndex)
		{
			// Waits up to 500 ms for a frame; on timeout the dequeued input buffer is queued
			// back empty.
			var frame = _audioFramesQueue.Dequeue(DequeueFrameQueueTimeoutMs);
			if (frame == null)
			{
				_codec.QueueInputBuffer(inputBufferIndex, 0, 0, 0, 0);
				return;
			}

			//Был получен входной буффер на декодирование
			var inputBuffer = GetInputBuffer(inputBufferIndex);

			//Копируем полученные данные в буффер декодирования
			var audioData = frame.Data;
			inputBuffer.Put(audioData.Buffer, audioData.BeginOffset, audioData.Length);

			//Отправляем данные на декодирование
			_codec.QueueInputBuffer(inputBufferIndex, 0, audioData.Length, 0, 0);
		}

		private ByteBuffer GetInputBuffer(int bufferIndex)
		{
			var inputBuffer = _inputBuffers[bufferIndex];
			// Clear resets position and limit so the new frame is written from the start.
			inputBuffer.Clear();
			return inputBuffer;
		}

		private MediaCodecInfoState GetOutputBufferStatus()
		{
			// Zero timeout: returns at once with a buffer index or a status code.
			return (MediaCodecInfoState)_codec.DequeueOutputBuffer(_bufferInfo, 0);
		}

		private void RaiseAudioFrameDecoded(byte[] obj)
		{
			AudioFrameDecoded?.Invoke(obj);
		}
	}
}

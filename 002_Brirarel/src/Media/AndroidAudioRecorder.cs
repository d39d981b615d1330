/*
 * Wraps Android's AudioRecord for mono 16-bit PCM from the microphone. Init must run before the
 * other calls; start and stop are marshalled to the main thread, while reads are awaited directly.
 */
using Android.Media;
using Android.OS;
using Core.Helpers.Media;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Brirarel.Media
{
	internal class AndroidAudioRecorder : IAudioRecorder
	{
		private AudioRecord _androidPlatformRecorder;

		public async Task StartRecordingAsync()
		{
			await MainThread.InvokeOnMainThreadAsync(() => _androidPlatformRecorder.StartRecording()); ;
		}

		public void Init(int sampleRateInHz, int bufferSize)
		{
			_androidPlatformRecorder = new AudioRecord(AudioSource.Mic, sampleRateInHz, ChannelIn.Mono, Encoding.Pcm16bit, bufferSize);
		}

		public async Task<int> ReadAudioChunkAsync(byte[] buffer, int offset, int chunkLength)
		{ 
			// Returns the count of bytes read, or a negative AudioRecord error code.
			var res = await _androidPlatformRecorder.ReadAsync(buffer, offset, chunkLength);
			return res;
		}

		public async Task StopRecordingAsync()
		{
			await MainThread.InvokeOnMainThreadAsync(() => _androidPlatformRecorder.Stop());
		}

		public void Dispose()
		{
			_androidPlatformRecorder?.Release();
			_androidPlatformRecorder?.Dispose();
		}
	}
}

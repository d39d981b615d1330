/*
 * Plays an audio byte array by writing it to a temporary mp3 file and pointing one reused
 * MediaPlayer at it; PlayAsync finishes when playback completes or the token is cancelled.
 */
using Android.Media;
using Core.Helpers.Media;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FileNotFoundException = Java.IO.FileNotFoundException;

namespace Brirarel.Media
{
	internal class AndroidAudioPlayer : IAudioPlayer
	{
		private readonly MediaPlayer _player;
		private readonly string _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),"tmp.mp3");
		private TaskCompletionSource<bool> _taskPlayingCompletion;

		public AndroidAudioPlayer()
		{
			_player = new MediaPlayer();
			_player.Completion += PlayerOnCompletion;
		}

		public async Task PlayAsync(byte[] audioData, CancellationToken cancellationToken)
		{

			if (File.Exists(_path))
				File.Delete(_path);
			

			await using var fileStreamWriter = File.Create(_path);
			fileStreamWriter.Write(audioData);
			fileStreamWriter.Flush();
			var file = new Java.IO.File(_path);
			file.SetReadable(true, false);
			var uri = Android.Net.Uri.FromFile(file);
			// Reset returns the reused player to the idle state, which it must be in before a new
			// data source is set.
			_player.Reset();
			await _player.SetDataSourceAsync(MainActivity.Instance, uri);
			_player.Prepare();
			// Playback runs at 1.5 times normal speed.
			_player.PlaybackParams = _player.PlaybackParams.SetSpeed(1.5f);
			// Cancellation stops the player and completes the pending wait; any exception thrown
			// there is swallowed.
			cancellationToken.Register(() =>
			{
				try
				{
					_player?.Stop();
					_taskPlayingCompletion?.TrySetResult(true);
				}
				catch (Exception)
				{
				}
				
			});
			
			_taskPlayingCompletion = new TaskCompletionSource<bool>();
			_player.Start();
			await _taskPlayingCompletion.Task;
		}

		public void Dispose() { }

		private void PlayerOnCompletion(object sender, EventArgs e)
		{
			_taskPlayingCompletion?.TrySetResult(true);
		}
	}
}

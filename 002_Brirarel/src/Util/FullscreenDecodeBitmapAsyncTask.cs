using System;
using Android.App;
using Android.Graphics;
using Android.OS;
using Brirarel.Views;
using Common.Helpers;
using Manager;

namespace Brirarel.Util
{
	/// <summary>
	/// Decodes one MJPEG frame off the main thread, downsampled to the display's size, and shows it
	/// on the player page. A task runs once; the page is left as it is when the frame is no picture.
	/// </summary>
	public class FullscreenDecodeBitmapAsyncTask : AsyncTask<RawFrame, int, Bitmap>
	{
		private readonly VideoPlayerView _playerView;
		private readonly int _width;
		private readonly int _height;
		private readonly Activity _activity;

		/// <param name="width">Display width to decode for; 0 decodes at full size.</param>
		/// <param name="height">Display height to decode for; 0 decodes at full size.</param>
		/// <param name="activity">The page's activity; nothing is shown once it is finishing.</param>
		public FullscreenDecodeBitmapAsyncTask(VideoPlayerView playerView, int width, int height, Activity activity)
		{
			_playerView = playerView;
			_width = width;
			_height = height;
			_activity = activity;
		}

		protected override Bitmap RunInBackground(params RawFrame[] frames)
		{
			try
			{
				var frame = frames.Length > 0 ? frames[0] : null;
				return frame?.Data == null ? null : BitmapHelper.DecodeBitmapFromArray(frame.Data, _width, _height);
			}
			catch (Exception ex)
			{
				AndroidApplicationManager.Log.LogError(ex, "3c8e5f0a-7d21-4b96-a4e3-92f1d6b07c58", "Error while decoding a fullscreen frame");
				return null;
			}
		}

		protected override void OnPostExecute(Bitmap bitmap)
		{
			if (bitmap == null || _activity.IsFinishing)
			{
				return;
			}

			_playerView.ShowMjpegFrame(bitmap);
		}
	}
}

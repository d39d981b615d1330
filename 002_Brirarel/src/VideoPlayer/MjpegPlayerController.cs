/*
 * Plays MJPEG by polling the camera rather than reacting to frames. A System.Timers.Timer fires
 * once per frame period on a pool thread, fetches the latest raw frame and, when one exists,
 * reports Playing and FrameReceived and hands it to the display. A NoConnectionChecker, reset on
 * each received frame, reports waiting and lost states, and the camera's ArchiveEnded becomes
 * ArchiveEnd. Stop does nothing before the first Play, and otherwise stops the camera, the checker
 * and the timer.
 */
using Common.Helpers;
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.VideoPlayer;
using Brirarel.Interfaces;
using Brirarel.Models;
using System;
using System.Timers;

namespace Brirarel.VideoPlayer
{
	public class MjpegPlayerController : PlayerController
	{
		private Timer _timer;

		private readonly IMjpegDisplay _display;

		public MjpegPlayerController(IMjpegDisplay display)
		{
			_display = display;

			NoConnectionChecker = new NoConnectionChecker();
		}

		public override void Play(ChannelConnectionParams connectionParams)
		{
			ConnectionParams = connectionParams;

			// Detaches from the previous camera before StartCamera may replace it, so an old
			// camera cannot raise ArchiveEnd.
			if (Camera != null)
			{
				Camera.ArchiveEnded -= OnArchiveEnded;
			}

			StartCamera();

			Camera.ArchiveEnded += OnArchiveEnded;

			// Interval is the frame period in ms; at 25 fps this is 40 ms. With an Fps of zero
			// the timer is not started.
			_timer = ConnectionParams.Fps > 0 ? new Timer(1000.0F / ConnectionParams.Fps) : new Timer();
			_timer.Elapsed += (sender, args) =>
			{
				try
				{
					var raw = Camera.GetRawFrame(0);
					// No frame this tick: the last-received time is left as is and nothing is
					// shown.
					if (raw == null)
						return;

					NoConnectionChecker.ResetLastReceivedFrameTime();
					RaisePlayerStateChanged(PlayerState.Playing);
					RaiseFrameReceived(new FrameMetaInfoEventArgs(raw.TimeStamp));
					_display?.ShowFrame(raw);
				}
				catch (Exception)
				{
				}
			};
			if (ConnectionParams.Fps > 0)
				_timer.Start();

			// Unsubscribe first so repeated plays keep one subscription to the same checker.
			NoConnectionChecker.WaitingForConnection -= OnWaitingForStart;
			NoConnectionChecker.ConnectionLost -= OnConnectionLost;
			NoConnectionChecker.WaitingForConnection += OnWaitingForStart;
			NoConnectionChecker.ConnectionLost += OnConnectionLost;

			NoConnectionChecker.ResetLastReceivedFrameTime();
			NoConnectionChecker.Start();
		}

		public override void Stop()
		{
			if (ConnectionParams == null)
			{
				return;
			}

			StopCamera();

			NoConnectionChecker.Stop();

			_timer.Stop();
			_timer.Dispose();
		}

		private void OnArchiveEnded(DateTime time)
		{
			RaisePlayerStateChanged(PlayerState.ArchiveEnd);
		}

		private void OnWaitingForStart(object sender, EventArgs args)
		{
			RaisePlayerStateChanged(PlayerState.WaitingForStart);
		}

		private void OnConnectionLost(object sender, EventArgs args)
		{
			RaisePlayerStateChanged(PlayerState.ConnectionLost);
		}
	}
}

/*
 * Fronts three format-specific controllers, H264, HEVC and MJPEG, choosing one per Play by the
 * stream's video format and forwarding their state, frame and decode-failure events as its own.
 * Play always stops all three first, so only one runs. State changes pass through
 * RaisePlayerStateChanged, which drops repeats, so the Playing state the MJPEG controller raises
 * on every frame reaches subscribers once.
 */
using Common.Helpers;
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.VideoPlayer;
using System;
using System.Drawing;
using Brirarel.Interfaces;

namespace Brirarel.VideoPlayer
{
	public class VideoPlayerController
	{
		private readonly H264PlayerController _h264PlayerController;
		private readonly HevcPlayerController _hevcPlayerController;
		private readonly MjpegPlayerController _mjpegPlayerController;

		public PlayerState CurrentState { get; set; } = PlayerState.WaitingForStart;
		public VideoStreamFormat CurrentFormat { get; set; }
		public Size MaxDecodedSize { get; set; }

		public event EventHandler<PlayerState> PlayerStateChanged;
		public event EventHandler<FrameMetaInfoEventArgs> FrameReceived;
		public event Action FailedToDecodeVideo;

		public VideoPlayerController(IDecodedVideoDisplay decodedVideoDisplay, IMjpegDisplay mjpegDisplay)
		{
			_mjpegPlayerController = new MjpegPlayerController(mjpegDisplay);
			_h264PlayerController = new H264PlayerController(decodedVideoDisplay);
			_hevcPlayerController = new HevcPlayerController(decodedVideoDisplay);

			_h264PlayerController.PlayerStateChanged += (sender, state) => RaisePlayerStateChanged(state);
			_h264PlayerController.FrameReceived += (sender, args) => RaiseFrameReceived(args);
			_h264PlayerController.FailedToDecodeVideo += OnFailedToDecodeVideo;

			_mjpegPlayerController.PlayerStateChanged += (sender, state) => RaisePlayerStateChanged(state);
			_mjpegPlayerController.FrameReceived += (sender, args) => RaiseFrameReceived(args);

			_hevcPlayerController.PlayerStateChanged += (sender, state) => RaisePlayerStateChanged(state);
			_hevcPlayerController.FrameReceived += (sender, args) => RaiseFrameReceived(args);
			_hevcPlayerController.FailedToDecodeVideo += OnFailedToDecodeVideo;
		}

		public void Play(ChannelConnectionParams connectionParams, bool realTimeAllowed, bool archiveAllowed)
		{
			// Stopping first means the controller for the previous format does not keep running
			// when the format changes.
			Stop();

			PlayInternal(connectionParams, realTimeAllowed, archiveAllowed);
		}

		public void Stop()
		{
			_mjpegPlayerController.Stop();
			_h264PlayerController.Stop();
			_hevcPlayerController.Stop();

			// Set directly, without an event; this makes the next WaitingForStart from
			// PlayInternal differ from CurrentState, so it is raised.
			CurrentState = PlayerState.Disconnected;
		}


		private void OnFailedToDecodeVideo()
		{
			FailedToDecodeVideo?.Invoke();
		}


		private void PlayInternal(ChannelConnectionParams connectionParams, bool realtimeAllowed, bool archiveAllowed)
		{
			RaisePlayerStateChanged(PlayerState.WaitingForStart);

			var videoMode = connectionParams.VideoMode;

			var isWaitingForStart = videoMode == VideoModeTypes.StreamModeArchive || videoMode == VideoModeTypes.StreamModeRealTime;
			// Only archive and real-time modes are gated: archive with archiveAllowed false gives
			// NoConnection and nothing plays, while any other video mode skips the check and
			// plays.
			var isPemittedPlay = (videoMode == VideoModeTypes.StreamModeArchive && archiveAllowed) || (videoMode == VideoModeTypes.StreamModeRealTime && realtimeAllowed);
			if (!isPemittedPlay && isWaitingForStart)
			{
				RaisePlayerStateChanged(PlayerState.NoConnection);
				return;
			}

			// A format with no case starts nothing, yet CurrentFormat below is still set to it.
			switch (connectionParams.VideoFormat)
			{
				case VideoStreamFormat.H264:
					_h264PlayerController.Play(connectionParams);
					break;

				case VideoStreamFormat.Mjpeg:
					_mjpegPlayerController.Play(connectionParams);
					break;
				case VideoStreamFormat.HEVC:
					_hevcPlayerController.Play(connectionParams);
					break;
			}

			CurrentFormat = connectionParams.VideoFormat;
		}

		private void RaisePlayerStateChanged(PlayerState newState)
		{
			// Repeats are dropped: CurrentState is WaitingForStart at construction, so the first
			// Play's WaitingForStart raises nothing.
			if (CurrentState == newState)
			{
				return;
			}
			CurrentState = newState;
			// Taken from the H264 controller on every change, whichever controller is playing.
			MaxDecodedSize = _h264PlayerController.MaxDecodedSize;
			PlayerStateChanged?.Invoke(this, newState);
		}

		private void RaiseFrameReceived(FrameMetaInfoEventArgs frameMetaInfoEventArgs)
		{
			FrameReceived?.Invoke(this, frameMetaInfoEventArgs);
		}
	}
}

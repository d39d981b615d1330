/*
 * Plays an H.265 stream. Bytes from an ActiveCamera pass through HevcStreamSource and a buffering
 * source into a HevcDecoder, which renders onto the display surface. The camera, the stream chain
 * and the connection-checker subscriptions are built once in the constructor. Each Play calls Stop
 * and then creates a new decoder bound to the current surface. Decoder events set the display size
 * and report decoded frames and decoding failure. The buffering source's last-frame mark becomes
 * ArchiveHaveEnded, and each decoded frame resets the no-connection timer.
 */
using Common.Helpers;
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using Core.Helpers.Video;
using Core.Helpers.Video.Hevc;
using Core.Helpers.VideoPlayer;
using Brirarel.Interfaces;
using Brirarel.Models;
using Brirarel.Util.Hevc;
using System;
using System.Drawing;
using System.Text;
using Core.Helpers;
using Core.Helpers.Logging;
using Manager;

namespace Brirarel.VideoPlayer
{
    public class HevcPlayerController : PlayerController
    {
        /// <summary>
        /// Buffers the HEVC source and records into _videoStreamStatistics; its FrameReceived feeds
        /// the current decoder.
        /// </summary>
        private readonly IVideoStreamSource<HevcFrameWrapper> _bufferingHevcStreamSource;
        private readonly VideoStreamStatistics _videoStreamStatistics = new VideoStreamStatistics();
        private readonly IDecodedVideoDisplay _hevcDisplay;
        private readonly ILogger _logger;

        public event Action FailedToDecodeVideo;

        /// <summary>
        /// Null until a decoder reports a resolution; Stop does not clear it, so a new session
        /// reports the previous size until its own arrives.
        /// </summary>
        private Size? _videoResolution;
        /// <summary>
        /// Null before the first Play and after each Stop; a new one is created by every Play.
        /// </summary>
        private HevcDecoder _hevcDecoder;

        public HevcPlayerController(IDecodedVideoDisplay hevcDisplay)
        {
            _hevcDisplay = hevcDisplay;
            NoConnectionChecker = new NoConnectionChecker();
            _logger = AndroidApplicationManager.Log;
            // The camera is created here, not through StartCamera, and frames reach this
            // controller only through the stream source, so Play does not call StartCamera.
            Camera = new ActiveCamera(AndroidApplicationManager.AudioPlayerKeeper,
                Encoding.ASCII, _logger, SharedLogic.SharedHttpClient);

            var hevcStream = new HevcStreamSource(Camera, _logger);
            _bufferingHevcStreamSource = new BufferingStreamSource<HevcFrameWrapper>(hevcStream,
                _videoStreamStatistics, _logger);
            _bufferingHevcStreamSource.FrameReceived += OnFrameReceived;
            _bufferingHevcStreamSource.LastFrameMarkReceived += OnArchiveEnded;

            NoConnectionChecker.WaitingForConnection += OnWaitingForConnection;
            NoConnectionChecker.ConnectionLost += OnConnectionLost;
        }

        public override void Play(ChannelConnectionParams connectionParams)
        {
            // Stopping first disposes any earlier decoder and halts the running stream, so
            // repeated Play calls do not leave two decoders fed at once.
            Stop();
            ConnectionParams = connectionParams;
            _hevcDecoder = new HevcDecoder(_hevcDisplay.Surface, _logger);
            _hevcDecoder.VideoResolutionReceived += OnVideoResolutionReceived;
            _hevcDecoder.FrameDecoded += OnFrameDecoded;
            _hevcDecoder.FramesDecodingFailed += OnFramesDecodingFailed;
            // Frames are requested only after the decoder exists and is subscribed, because
            // OnFrameReceived calls the decoder directly.
            _bufferingHevcStreamSource.StartReceivingFrames(ConnectionParams);
            NoConnectionChecker.ResetLastReceivedFrameTime();
            NoConnectionChecker.Start();
        }

        public override void Stop()
        {
            NoConnectionChecker.Stop();
            _bufferingHevcStreamSource.StopReceivingFrames();
            // No decoder means Play has not run since the last Stop; the checker and the stream
            // are already stopped above.
            if (_hevcDecoder == null)
            {
                return;
            }
            _hevcDecoder.VideoResolutionReceived -= OnVideoResolutionReceived;
            _hevcDecoder.FrameDecoded -= OnFrameDecoded;
            _hevcDecoder.FramesDecodingFailed -= OnFramesDecodingFailed;
            _hevcDecoder.Dispose();
            _hevcDecoder = null;
        }

        private void OnFramesDecodingFailed()
        {
            FailedToDecodeVideo?.Invoke();
        }

        private void OnFrameDecoded(DateTime decodedFrameTimeStamp)
        {
            RaisePlayerStateChanged(PlayerState.FrameReceived);
            // Until a resolution is known the event carries only the timestamp; after that it also
            // carries the resolution and the fixed H265 format.
            var args = !_videoResolution.HasValue
                ? new FrameMetaInfoEventArgs(decodedFrameTimeStamp)
                : new FrameMetaInfoEventArgs(decodedFrameTimeStamp,
                    new Resolution(_videoResolution.Value.Width, _videoResolution.Value.Height),
                    VideoStreamFormat.H265);
            RaiseFrameReceived(args);
            NoConnectionChecker.ResetLastReceivedFrameTime();
        }

        private void OnVideoResolutionReceived(Size videoResolution)
        {
            _videoResolution = videoResolution;
            _hevcDisplay.SetSize(videoResolution.Width, videoResolution.Height);
        }

        private void OnFrameReceived(HevcFrameWrapper frame)
        {
            // Relies on Play having created the decoder before StartReceivingFrames.
            _hevcDecoder.DecodeFrame(frame);
        }

        private void OnArchiveEnded(DateTime lastFrameTimeUtc)
        {
            // The last frame's UTC time is sent as a frame before the archive-ended state, so
            // listeners see the final position first.
            RaiseFrameReceived(new FrameMetaInfoEventArgs(lastFrameTimeUtc));
            RaisePlayerStateChanged(PlayerState.ArchiveHaveEnded);
        }

        private void OnConnectionLost(object sender, EventArgs args)
        {
            RaisePlayerStateChanged(PlayerState.ConnectionLost);
        }

        private void OnWaitingForConnection(object sender, EventArgs args)
        {
            RaisePlayerStateChanged(PlayerState.WaitingForConnection);
        }
    }
}

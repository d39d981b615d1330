/*
 * Plays a channel's H.264 stream. The base class's ActiveCamera is connected to an
 * H264DecoderHelper, which draws to the display's surface, and the decoder, camera and
 * connection-checker events are turned into player states and frame metadata. Play reuses the
 * camera from StartCamera and subscribes the handlers again. Stop unsubscribes the decoder
 * handlers, stops the camera only when connection parameters were set, clears the decoder and
 * detaches the surface. Every drawn frame resets the no-connection timer, so the checker reports a
 * stalled connection only when drawing stops.
 */
using Common.Helpers;
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.Storage;
using Core.Helpers.VideoPlayer;
using Brirarel.Interfaces;
using Brirarel.Models;
using Brirarel.Util;
using Brirarel.Util.H264;
using System;
using System.Drawing;

namespace Brirarel.VideoPlayer
{
    public class H264PlayerController : PlayerController
    {
        private readonly IDecodedVideoDisplay _decodedVideoDisplay;
        /// <summary>
        /// Play gives it the display surface and the camera as its raw frame source; it raises the
        /// resolution, drawn-frame and failure events handled below.
        /// </summary>
        private readonly H264DecoderHelper _decoderHelper;

        public event Action FailedToDecodeVideo;

        public H264PlayerController(IDecodedVideoDisplay decodedVideoDisplay)
        {
            _decodedVideoDisplay = decodedVideoDisplay;
            NoConnectionChecker = new NoConnectionChecker();
            _decoderHelper = new H264DecoderHelper();
        }

        /// <summary>
        /// Copied from the decoder when it reports a frame format too large for the device, so
        /// listeners can read the limit after the FrameFormatIsToBigForDeviceReceived state.
        /// </summary>
        public Size MaxDecodedSize { get; set; }

        public override void Play(ChannelConnectionParams connectionParams)
        {
            // The decoder gets the parameters before StartCamera, which starts the camera with the
            // base class's ConnectionParams.
            _decoderHelper.ConnectionParams = connectionParams;
            ConnectionParams = connectionParams;
            if (Camera != null)
            {
                // StartCamera keeps the same camera instance, so the old handler is removed first;
                // otherwise a repeated Play would raise ArchiveHaveEnded twice.
                Camera.ArchiveEnded -= OnArchiveEnded;
            }

            // Removing before adding keeps exactly one handler of each on the checker across
            // repeated Play calls.
            NoConnectionChecker.WaitingForConnection -= OnWaitingForConnection;
            NoConnectionChecker.ConnectionLost -= OnConnectionLost;
            StartCamera();
            Camera.ArchiveEnded += OnArchiveEnded;
            _decoderHelper.SetSurface(_decodedVideoDisplay.Surface);
            _decoderHelper.SetRawFrameDataSource(Camera);
            _decoderHelper.FrameResolutionReceived += OnFrameResolutionReceived;
            _decoderHelper.FrameFormatIsToBigForDeviceReceived += OnFrameFormatIsToBigForDeviceReceived;
            _decoderHelper.OnFrameDrawn += OnFrameDrawn;
            _decoderHelper.NotEnoughResourcesForDecoding += OnNotEnoughResourcesForDecoding;
            NoConnectionChecker.WaitingForConnection += OnWaitingForConnection;
            NoConnectionChecker.ConnectionLost += OnConnectionLost;
            // The frame time is reset before Start so silence is measured from this Play and not
            // from an earlier session.
            NoConnectionChecker.ResetLastReceivedFrameTime();
            NoConnectionChecker.Start();
        }

        public override void Stop()
        {
            NoConnectionChecker.Stop();
            // ConnectionParams stays null until the first Play, so a Stop before any Play does not
            // touch the camera.
            if (ConnectionParams != null)
            {
                StopCamera();
            }
            _decoderHelper.FrameResolutionReceived -= OnFrameResolutionReceived;
            _decoderHelper.FrameFormatIsToBigForDeviceReceived -= OnFrameFormatIsToBigForDeviceReceived;
            _decoderHelper.OnFrameDrawn -= OnFrameDrawn;
            _decoderHelper.NotEnoughResourcesForDecoding -= OnNotEnoughResourcesForDecoding;
            _decoderHelper.Clear(true);
            _decoderHelper.SetSurface(null);
        }

        private void OnFrameFormatIsToBigForDeviceReceived()
        {
            MaxDecodedSize = _decoderHelper.MaxDecodedSize;
            RaisePlayerStateChanged(PlayerState.FrameFormatIsToBigForDeviceReceived);
        }

        private void OnNotEnoughResourcesForDecoding()
        {
            FailedToDecodeVideo?.Invoke();
        }

        private void OnArchiveEnded(DateTime time)
        {
            // After the archive ends, drawn frames no longer raise FrameReceived or reset the
            // no-connection timer; a later Play subscribes again.
            _decoderHelper.OnFrameDrawn -= OnFrameDrawn;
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

        private void OnFrameDrawn(OutputFrameInfo info)
        {
            RaisePlayerStateChanged(PlayerState.FrameReceived);
            var args = new FrameMetaInfoEventArgs(info.FrameTimeStamp,
                    new Resolution(info.FrameSize.Width, info.FrameSize.Height), info.VideoFormat);
            RaiseFrameReceived(args);
            // Each drawn frame pushes back the point at which the checker reports waiting or lost
            // connection.
            NoConnectionChecker.ResetLastReceivedFrameTime();
        }

        private void OnFrameResolutionReceived(Size size)
        {
            // Resizes the display to the resolution the decoder reports; the null check covers a
            // display passed in as null.
            _decodedVideoDisplay?.SetSize(size.Width, size.Height);
        }
    }
}

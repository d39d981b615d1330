/*
 * Wraps one frame receiver per StartReceivingFrames call and exposes it as a raw frame provider.
 * GetRawFrame pulls the receiver's current frame and, when one arrives, records its bytes, the UTC
 * time it was pulled and the frame's own timestamp. The receiver's ArchiveEnded is re-raised as
 * this class's ArchiveEnded, carrying the timestamp of the last frame pulled rather than anything
 * from the receiver. StartReceivingFrames must run before GetRawFrame, which uses the receiver
 * without a null check; StopReceivingFrames stops the stream and unsubscribes.
 */
using Common.Helpers;
using Common.Sound;
using Common.Util;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text;
using Common.Statistics;

namespace Core.Helpers.Util
{
    public class ActiveCamera : IRawFrameProvider
    {
        public event Action<DateTime> ArchiveEnded;
        /// <summary>
        /// UTC wall-clock time of the last successful pull, or of the last StartReceivingFrames or
        /// ResetLastFrameTimestamp call if that came later.
        /// </summary>
        public DateTime LastDrawnFrameTime { get; private set; }

        public byte[] LastDrawnFrame { get; private set; }


        public Guid ChannelId
        {
            get { return _connectionParams.Id; }
        }

        public VideoModeTypes Mode => _connectionParams.VideoMode;


        private readonly AudioPlayerKeeper _playerKeeper;
        private readonly Encoding _dataEncoding;
        private readonly ILogger _logger;
        private readonly SharedHttpClientProvider _sharedHttpClientProvider;
        private FrameReceiver _receiver;
        private ChannelConnectionParams _connectionParams;

        /// <summary>
        /// The pulled frame's own timestamp, read only when ArchiveEnded is re-raised.
        /// </summary>
        DateTime _lastFrameTimestamp;

        public ActiveCamera(AudioPlayerKeeper playerKeeper, Encoding dataEncoding, ILogger logger, SharedHttpClientProvider sharedHttpClientProvider)
        {
            _playerKeeper = playerKeeper;
            _dataEncoding = dataEncoding;
            _logger = logger;
            _sharedHttpClientProvider = sharedHttpClientProvider;
        }

        public RawFrame GetRawFrame(int timeOutMs = 0)
        {
            RawFrame frame = _receiver.TryGetCurrentFrame(timeOutMs);
            if (frame != null)
            {
                LastDrawnFrame = frame.Data.Buffer;
                LastDrawnFrameTime = DateTime.UtcNow;
                _lastFrameTimestamp = frame.TimeStamp;
            }

            return frame;
        }

        /// <summary>
        /// Before any StartReceivingFrames this reports false with an interval of 0 instead of
        /// throwing.
        /// </summary>
        public bool TryGetAvgFrameInterval(out double avgFrameInterval)
        {
            if (_receiver == null)
            {
                avgFrameInterval = 0;
                return false;
            }
            return _receiver.TryGetAvgFrameInterval(out avgFrameInterval);
        }

        public DateTime GetLastFrameTimestamp()
        {
            // Returns the pull time, LastDrawnFrameTime, not the frame's own timestamp.
            return LastDrawnFrameTime;
        }

        public void StopReceivingFrames()
        {
            if (_receiver == null)
                return;
            // Locks on the receiver instance so that stopping and unsubscribing happen as one step
            // for anyone else locking the same object.
            lock (_receiver)
            {
                _receiver.StopStream();
                _receiver.ArchiveEnded -= RaiseArchiveEndedEvent;
            }
        }

        public void StartReceivingFrames(ChannelConnectionParams connectionParams)
        {
            // The current receiver is replaced without being stopped; HevcStreamSource calls
            // StopReceivingFrames before this.
            _connectionParams = connectionParams;
            _receiver = new FrameReceiver(connectionParams, _logger, _playerKeeper, _dataEncoding, _sharedHttpClientProvider);
            _receiver.ArchiveEnded += RaiseArchiveEndedEvent;
            // Until the first frame is pulled, LastDrawnFrameTime holds the start time instead of
            // its default value.
            LastDrawnFrameTime = DateTime.UtcNow;
        }

        public void ResetLastFrameTimestamp()
        {
            LastDrawnFrameTime = DateTime.UtcNow;
        }

        private void RaiseArchiveEndedEvent()
        {
            ArchiveEnded?.Invoke(_lastFrameTimestamp);
        }
    }
}

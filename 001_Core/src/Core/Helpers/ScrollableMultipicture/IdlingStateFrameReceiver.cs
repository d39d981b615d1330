/*
 * Feeds the scrollable grid with frames while it rests. Start copies the cell-to-camera map, opens
 * streams for the visible cells and starts a timer; UpdateVisibleInterval brings the streams in
 * line with the new interval; Stop disposes the timer and every stream. Each timer tick polls
 * every stream under _lockObj, records what to report, and raises the events only after releasing
 * the lock. _lockObj guards the cameras, the interval, the started flag, the timer and the
 * streams, while _fetchLockObj only keeps ticks from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Helpers;
using Common.Util;
using Core.Helpers.Helpers;
using Core.Helpers.Logging;
using Core.Helpers.Storage;

namespace Core.Helpers.ScrollableMultipicture
{
    /// <summary>
    /// Frames for the scrollable grid while it rests: one live stream per visible cell, sized to the
    /// cell, polled on a timer at the given fps. Cells scrolled out of the visible interval stop
    /// their streams; channels without the right to live video get none.
    /// </summary>
    public class IdlingStateFrameReceiver<TImage> : IScrollableMultipictureFramesReceiver<TImage>
    {
        /// <summary>
        /// Silence thresholds compared on each tick: past 5 s a cell counts as waiting, past 15 s
        /// as lost.
        /// </summary>
        private static readonly TimeSpan WaitingForFrameTimeout = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan LostConnectionTimeout = TimeSpan.FromSeconds(15);

        private readonly ILogger _logger;
        private readonly IScrollableMultipictureView<TImage> _view;
        private readonly IRawFrameProviderFactory _rawFrameProviderFactory;
        private readonly IImageFactory<TImage> _imageFactory;
        private readonly object _lockObj = new object();
        /// <summary>
        /// Taken with TryEnter only, so it never blocks a timer thread.
        /// </summary>
        private readonly object _fetchLockObj = new object();
        /// <summary>
        /// The running streams by cell position.
        /// </summary>
        private readonly Dictionary<int, CellStream> _streams = new Dictionary<int, CellStream>();

        private Dictionary<int, Channel> _cameras = new Dictionary<int, Channel>();
        private int _firstVisibleIndex;
        /// <summary>
        /// With first index 0, a last index of -1 is an empty interval, so no cell counts as
        /// visible until UpdateVisibleInterval is called.
        /// </summary>
        private int _lastVisibleIndex = -1;
        private int _fps = 1;
        private bool _isStarted;
        private Timer _fetchFramesTimer;

        public IdlingStateFrameReceiver(ILogger logger, IScrollableMultipictureView<TImage> view,
            IRawFrameProviderFactory rawFrameProviderFactory, IImageFactory<TImage> imageFactory)
        {
            _logger = logger;
            _view = view;
            _rawFrameProviderFactory = rawFrameProviderFactory;
            _imageFactory = imageFactory;
        }

        public event EventHandler<FrameReceivedEventArgs<TImage>> FrameReceived;
        public event EventHandler<Guid> NoFramesTimeoutExceeded;
        public event EventHandler<Guid> ConnectionLost;

        /// <summary>
        /// An interval given before Start is kept, so streams start for it at once.
        /// </summary>
        public void UpdateVisibleInterval(int firstVisibleIndex, int lastVisibleIndex)
        {
            lock (_lockObj)
            {
                _firstVisibleIndex = firstVisibleIndex;
                _lastVisibleIndex = lastVisibleIndex;
                if (_isStarted)
                {
                    UpdateStreams();
                }
            }
        }

        /// <summary>
        /// Starting again replaces the cameras and the rate; streams of the previous start stop.
        /// </summary>
        public void Start(IEnumerable<KeyValuePair<int, Channel>> positionToCameraPairs, int fps)
        {
            lock (_lockObj)
            {
                StopTimerAndStreams();

                // ToDictionary throws on a duplicate position; that exception leaves this method
                // after the old streams were stopped and before _isStarted is set.
                _cameras = positionToCameraPairs.ToDictionary(pair => pair.Key, pair => pair.Value);
                // A rate of 0 or below becomes 1, which also keeps the division below from
                // reaching zero; 1 fps gives a 1000 ms interval.
                _fps = Math.Max(1, fps);
                _isStarted = true;
                UpdateStreams();

                // 4 fps gives a frame every 250 ms.
                var interval = TimeSpan.FromMilliseconds(1000.0 / _fps);
                // The first tick comes one interval after start, not at once.
                _fetchFramesTimer = new Timer(state => FetchFrames(), null, interval, interval);
            }
        }

        public void Stop()
        {
            lock (_lockObj)
            {
                // Cleared under the lock, so a tick waiting for it sees false and returns without
                // touching the streams.
                _isStarted = false;
                StopTimerAndStreams();
            }
        }

        private void StopTimerAndStreams()
        {
            _fetchFramesTimer?.Dispose();
            _fetchFramesTimer = null;

            // A copy of the keys is needed because StopStream removes entries from the dictionary
            // being walked.
            foreach (var position in _streams.Keys.ToList())
            {
                StopStream(position);
            }
        }

        /// <summary>
        /// Keeps the streams of cells still visible with the same camera, stops the others and
        /// starts the missing ones.
        /// </summary>
        private void UpdateStreams()
        {
            // Cells with no channel, or whose channel lacks the right to live video, get no
            // stream.
            var neededCameras = _cameras
                .Where(pair => pair.Key >= _firstVisibleIndex && pair.Key <= _lastVisibleIndex)
                .Where(pair => pair.Value != null && pair.Value.AllowedRealtime)
                .ToDictionary(pair => pair.Key, pair => pair.Value);

            // A visible cell now showing another camera is stopped here and, as its position
            // leaves _streams, started again by the loop below.
            var streamsToStop = _streams
                .Where(pair => !neededCameras.TryGetValue(pair.Key, out var camera) || camera.CameraId != pair.Value.CameraId)
                .Select(pair => pair.Key)
                .ToList();
            foreach (var position in streamsToStop)
            {
                StopStream(position);
            }

            foreach (var pair in neededCameras.Where(pair => !_streams.ContainsKey(pair.Key)))
            {
                StartStream(pair.Key, pair.Value);
            }
        }

        private void StartStream(int position, Channel camera)
        {
            try
            {
                var provider = _rawFrameProviderFactory.CreateRawFrameProvider();
                // The stream is sized to the cell as the view reports it at this moment.
                provider.StartReceivingFrames(CreateConnectionParams(camera, _view.GetCellSize(position)));
                // Stored only after the start succeeded; a failed start leaves the cell without a
                // stream, so the next UpdateStreams tries it again.
                _streams[position] = new CellStream(camera.CameraId, provider);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "3E0B5C2A-71D4-4F0E-9C36-5A8E2B1D7F40", "Start of a scrollable multipicture stream");
            }
        }

        private void StopStream(int position)
        {
            if (!_streams.TryGetValue(position, out var stream))
            {
                return;
            }

            // Removed before stopping, so a stop that throws still drops the stream.
            _streams.Remove(position);
            try
            {
                stream.Provider.StopReceivingFrames();
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "B8D1E4F6-2C7A-4E93-8F15-0D6C3A9B2E71", "Stop of a scrollable multipicture stream");
            }
        }

        /// <summary>
        /// Live substream at the cell's size and the receiver's rate, without sound.
        /// </summary>
        private ChannelConnectionParams CreateConnectionParams(Channel camera, Size cellSize)
        {
            var channelParams = new ChannePlayingParams(camera.CameraId, VideoModeTypes.ShowRealTime);
            var videoParams = new VideoPlayingParams(StreamType.Substream, VideoStreamFormat.VideoOnDemand,
                new CustomSize(cellSize.Width, cellSize.Height), _fps, RotationMode.NoRotation);

            return new ChannelConnectionParams(channelParams, camera.GetServerConnectionParams(), videoParams, new AudioPlayingParams(false))
            {
                Name = camera.Name
            };
        }

        /// <summary>
        /// Takes the newest frame of each stream. A stream without frames for 5 s is reported once
        /// as waiting, for 15 s once as lost; a frame starts the count again. The events are
        /// raised outside the lock, on the timer's thread.
        /// </summary>
        private void FetchFrames()
        {
            // A tick still running makes the next one skip rather than queue up.
            if (!Monitor.TryEnter(_fetchLockObj))
            {
                return;
            }

            // Handlers run outside _lockObj, so a slow handler does not hold up
            // UpdateVisibleInterval or Stop on other threads.
            var notifications = new List<Action>();
            try
            {
                lock (_lockObj)
                {
                    if (!_isStarted)
                    {
                        // The finally block below still releases _fetchLockObj on this early
                        // return.
                        return;
                    }

                    foreach (var pair in _streams)
                    {
                        CollectNotification(pair.Key, pair.Value, notifications);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "6F2A9D3C-8B41-4C7E-A5D0-1E9F7B3C6A28", "Frames of the scrollable multipicture");
            }
            finally
            {
                Monitor.Exit(_fetchLockObj);
            }

            // Each handler's failure is logged on its own, so one failing handler does not stop
            // the rest.
            foreach (var notify in notifications)
            {
                try
                {
                    notify();
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "D1C7A3E5-4F28-4B90-9E6A-3B5F2C8D0A17", "Handler of a scrollable multipicture frame");
                }
            }
        }

        private void CollectNotification(int position, CellStream stream, List<Action> notifications)
        {
            // A null result means the stream has no new frame since the last tick.
            var frame = stream.Provider.GetRawFrame();
            var now = DateTime.UtcNow;
            if (frame != null)
            {
                // Clearing both flags lets a later silence be reported again.
                stream.LastFrameTime = now;
                stream.IsWaitingReported = false;
                stream.IsLossReported = false;
                // The image is built from a copy of the frame's bytes.
                var image = _imageFactory.CreateImage(frame.Data.GetDataBytesCopy());
                var args = new FrameReceivedEventArgs<TImage>(position, stream.CameraId, image);
                notifications.Add(() => FrameReceived?.Invoke(this, args));
                return;
            }

            var silence = now - stream.LastFrameTime;
            // Loss is checked first. At 1 fps a silent stream reports waiting at the tick about 6
            // s in, loss at about 16 s, and nothing more until a frame arrives.
            if (silence > LostConnectionTimeout && !stream.IsLossReported)
            {
                stream.IsLossReported = true;
                notifications.Add(() => ConnectionLost?.Invoke(this, stream.CameraId));
            }
            else if (silence > WaitingForFrameTimeout && !stream.IsWaitingReported)
            {
                stream.IsWaitingReported = true;
                notifications.Add(() => NoFramesTimeoutExceeded?.Invoke(this, stream.CameraId));
            }
        }

        private class CellStream
        {
            public CellStream(Guid cameraId, IRawFrameProvider provider)
            {
                CameraId = cameraId;
                Provider = provider;
                // Silence is counted from the stream's creation until its first frame.
                LastFrameTime = DateTime.UtcNow;
            }

            public Guid CameraId { get; }

            public IRawFrameProvider Provider { get; }

            public DateTime LastFrameTime { get; set; }

            public bool IsWaitingReported { get; set; }

            public bool IsLossReported { get; set; }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common.Helpers;
using Core.Helpers.Logging;

namespace Core.Helpers.Video
{
    /// <summary>
    /// Evens out the arrival of a stream's frames: what the source delivers is queued and handed on
    /// from a long-running task at the average rate the frames arrive at, so network jitter does not
    /// reach the decoder. The end of the archive is passed on once the queued frames are out.
    /// </summary>
    public class BufferingStreamSource<T> : IVideoStreamSource<T> where T : IFrameWrapper
    {
        /// <summary>
        /// Frames held at most, about 2 s at 25 fps. On overflow the queue is dropped and filling
        /// starts again at the next independent frame, as a decoder can't start from any other.
        /// </summary>
        private const int MaxBufferedFrames = 50;

        /// <summary>
        /// While more frames than this are held, they are handed on at twice the arrival rate until
        /// the queue is back down.
        /// </summary>
        private const int TargetBufferedFrames = 5;

        /// <summary>
        /// The longest wait between two frames, so the figures of a stalled stream hold no frame back.
        /// </summary>
        private const double MaxFrameIntervalMs = 500;

        private readonly IVideoStreamSource<T> _source;
        private readonly VideoStreamStatistics _statistics;
        private readonly ILogger _logger;
        private readonly Queue<T> _frames = new Queue<T>();
        private readonly object _locker = new object();

        private CancellationTokenSource _cancellationTokenSource;
        private bool _waitingForIndependentFrame;
        private DateTime? _lastFrameMark;

        public BufferingStreamSource(IVideoStreamSource<T> source, VideoStreamStatistics statistics, ILogger logger)
        {
            _source = source;
            _statistics = statistics;
            _logger = logger;
            _source.FrameReceived += OnSourceFrameReceived;
            _source.LastFrameMarkReceived += OnSourceLastFrameMarkReceived;
        }

        public event Action<T> FrameReceived;

        public event Action<DateTime> LastFrameMarkReceived;

        /// <summary>
        /// Starts afresh: an empty queue, new figures, and frames taken from the first independent one.
        /// </summary>
        public void StartReceivingFrames(ChannelConnectionParams connectionParams)
        {
            StopReceivingFrames();
            CancellationToken token;
            lock (_locker)
            {
                _waitingForIndependentFrame = true;
                _lastFrameMark = null;
                _cancellationTokenSource = new CancellationTokenSource();
                token = _cancellationTokenSource.Token;
            }

            _statistics.ReceiveStatistics.Clear();
            _statistics.BufferStatistics.Clear();
            _statistics.FrameStatistics.Clear();
            _statistics.QueueStatistics.Clear();
            Task.Factory.StartNew(() => HandOnFrames(token), token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            _source.StartReceivingFrames(connectionParams);
        }

        /// <summary>
        /// Queued frames are dropped; a frame being handed on at this moment still arrives.
        /// </summary>
        public void StopReceivingFrames()
        {
            _source.StopReceivingFrames();
            lock (_locker)
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource = null;
                _frames.Clear();
                _lastFrameMark = null;
                Monitor.PulseAll(_locker);
            }
        }

        private void OnSourceFrameReceived(T frame)
        {
            _statistics.ReceiveStatistics.Add(Environment.TickCount);
            lock (_locker)
            {
                if (_cancellationTokenSource == null)
                {
                    return;
                }

                if (_frames.Count >= MaxBufferedFrames)
                {
                    _logger?.LogInfo($"Frames buffer overflow: {_frames.Count} frames dropped");
                    _frames.Clear();
                    _waitingForIndependentFrame = true;
                }

                if (_waitingForIndependentFrame && !frame.IsIndependentFrame)
                {
                    return;
                }

                _waitingForIndependentFrame = false;
                _frames.Enqueue(frame);
                _statistics.QueueStatistics.Add(_frames.Count);
                Monitor.PulseAll(_locker);
            }
        }

        private void OnSourceLastFrameMarkReceived(DateTime lastFrameTimeUtc)
        {
            lock (_locker)
            {
                _lastFrameMark = lastFrameTimeUtc;
                Monitor.PulseAll(_locker);
            }
        }

        private void HandOnFrames(CancellationToken token)
        {
            var lastHandedOnTicks = 0;
            while (!token.IsCancellationRequested)
            {
                T frame;
                DateTime? lastFrameMark = null;
                int framesLeft;
                lock (_locker)
                {
                    while (_frames.Count == 0 && _lastFrameMark == null && !token.IsCancellationRequested)
                    {
                        Monitor.Wait(_locker, 100);
                    }

                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    if (_frames.Count == 0)
                    {
                        // Only once every queued frame is out does the archive end reach the player.
                        frame = default(T);
                        lastFrameMark = _lastFrameMark;
                        _lastFrameMark = null;
                    }
                    else
                    {
                        frame = _frames.Dequeue();
                    }

                    framesLeft = _frames.Count;
                }

                if (lastFrameMark.HasValue)
                {
                    LastFrameMarkReceived?.Invoke(lastFrameMark.Value);
                    continue;
                }

                var waitMs = GetFrameIntervalMs(framesLeft) - (Environment.TickCount - lastHandedOnTicks);
                if (lastHandedOnTicks != 0 && waitMs > 0 && token.WaitHandle.WaitOne(waitMs))
                {
                    return;
                }

                lastHandedOnTicks = Environment.TickCount;
                _statistics.BufferStatistics.Add(lastHandedOnTicks);
                _statistics.FrameStatistics.Add((DateTime.UtcNow - frame.ReceiveTimeUtc).TotalMilliseconds);
                try
                {
                    FrameReceived?.Invoke(frame);
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "6f0b3d2e-8a41-4c57-9e2d-5b7a1c9f4e63", "Error while handing on a buffered frame");
                }
            }
        }

        /// <summary>
        /// The average time between arriving frames, halved while the queue is over its target; no
        /// wait until the figures cover a first portion of the stream.
        /// </summary>
        private int GetFrameIntervalMs(int framesLeft)
        {
            var receiveStatistics = _statistics.ReceiveStatistics;
            if (!receiveStatistics.IsStatisticsActual())
            {
                return 0;
            }

            var intervalMs = Math.Min(receiveStatistics.Avg, MaxFrameIntervalMs);
            return (int) (framesLeft > TargetBufferedFrames ? intervalMs / 2 : intervalMs);
        }
    }
}

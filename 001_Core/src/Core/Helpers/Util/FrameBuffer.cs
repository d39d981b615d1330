/*
 * Passes received video frames to a renderer through a rendering queue, either directly or after a
 * pacing stage. When the buffer length is above zero, Add fills _frameQueue, and a background loop
 * started by the constructor moves one frame at a time into _framesForRendering. Between frames it
 * sleeps for an interval that shrinks as frames wait longer. With a zero length, Add forwards
 * frames straight to the rendering queue and no loop runs. For H264, DequeueFrame and
 * EnqueueFrameToRenderingQueue share _lockObj and _waitIframe, so after a backlog is dropped
 * nothing is queued until the next I-frame.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Common.Helpers;
using Common.Util;

namespace Core.Helpers.Util
{
    public class FrameBuffer
    {
        private readonly DataQueue<RawFrame> _frameQueue;
        private readonly DataQueue<RawFrame> _framesForRendering;
        private readonly double _bufferLengthMs;
        private readonly VideoStreamFormat _streamFormat;
        private readonly string _iFrameType = "video, h264, i-frame";
        private readonly FrameBufferStat _stat = new FrameBufferStat();
        private readonly object _lockObj = new object();
        /// <summary>
        /// Set by DequeueFrame after it drops a backlog and cleared by the next incoming I-frame;
        /// while it is set, H264 frames are discarded instead of queued.
        /// </summary>
        private volatile bool _waitIframe;
        private readonly bool _disableBuffering;
        /// <summary>
        /// Pacing base in milliseconds; it starts at 30 and is replaced by the measured average
        /// once the statistics have one.
        /// </summary>
        private int _avgFrameInterval = 30;
        private readonly Guid _receiverId;
        private readonly Guid _cameraId;
        
        /// <summary>
        /// Created only by Start, so it stays null when buffering is disabled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        #region Public methods

        public FrameBuffer(int bufferLengthMs, VideoStreamFormat videoFormat, Guid receiverId, Guid cameraId)
        {
            if (bufferLengthMs < 0)
            {
                throw new ArgumentOutOfRangeException("bufferLengthMs");
            }

            _disableBuffering = bufferLengthMs == 0;
            _bufferLengthMs = bufferLengthMs;
            _streamFormat = videoFormat;
            _receiverId = receiverId;
            _cameraId = cameraId;

            // The input queue limit is a third of the buffer length but at least 100: 600 ms gives
            // 200, while 150 ms gives 50, which rises to 100.
            var queueLimit = Math.Max((int)(_bufferLengthMs / 3.0), 100);
            _frameQueue = new DataQueue<RawFrame>(_disableBuffering ? 0 : queueLimit);
            _framesForRendering = new DataQueue<RawFrame>(videoFormat == VideoStreamFormat.MJPEG ? 1 : 1000);

            if (!_disableBuffering)
            {
                this.Start();
            }
        }

        public event Action<Exception> ErrorOccurred;

        public void Add(RawFrame rawFrame)
        {
            // H264 data is rewrapped as H264Frame, whose constructor splits the bytes into NAL
            // units; other formats pass through as the same object.
            RawFrame frame = _streamFormat == VideoStreamFormat.H264
                ? new H264Frame(rawFrame.Data, rawFrame.ContentType, rawFrame.TimeStamp, rawFrame.ReceivedTime)
                : rawFrame;

            // Frames are stamped with the ids captured at construction before either queue sees
            // them.
            frame.ReceiverId = _receiverId;
            frame.CameraId = _cameraId;

            if (_disableBuffering)
            {
                this.EnqueueFrameToRenderingQueue(frame);
            }
            else
            {
                this._frameQueue.Enqueue(frame);
            }
        }

        public RawFrame DequeueFrame(int timeOutMs)
        {
            // The result can be null, as the check below allows.
            RawFrame frameToRendering = this._framesForRendering.Dequeue(timeOutMs);

            // when renderer so slown that "_framesForRendering" is overflow, we clear it and waiting for 
            //    one by one send of I-Frame and all dependent of it frames
            if (this._streamFormat == VideoStreamFormat.H264)
            {
                // The lock keeps the clear and the flag change from interleaving with
                // EnqueueFrameToRenderingQueue, so no frame is queued between them.
                lock (this._lockObj)
                {
                    // Trimming happens only when the frame just taken is an I-frame and more than
                    // 100 frames remain behind it, for example 150; all of them are dropped and
                    // the caller still gets this I-frame.
                    if (frameToRendering != null && this._framesForRendering.Count > 100 &&
                        frameToRendering.ContentType.Contains(this._iFrameType))
                    {
                        this._framesForRendering.Clear();
                        this._waitIframe = true;
                    }
                }
            }

            return frameToRendering;
        }

        public void Stop()
        {
            // The null-conditional call is needed because the token source exists only when the
            // pump loop was started; cancelling ends that loop.
            this._cancellationTokenSource?.Cancel();
            // Only pending input is cleared; frames already in the rendering queue stay.
            this._frameQueue.Clear();
        }

        #region Statistics

        public string GetStatictics()
        {
            return this._stat.GetStatictics();
        }

        public void ClearStatistics()
        {
            this._stat.Clear();
        }

        public bool TryGetAvgBufferingFrameInterval(out double avgBufferingFrameInterval)
        {
            return this._stat.TryGetAvgFrameInterval(out avgBufferingFrameInterval);
        }

        #endregion

        #endregion

        #region Private methods

        private void EnqueueFrameToRenderingQueue(RawFrame frame)
        {
            if (this._streamFormat == VideoStreamFormat.H264)
            {
                lock (this._lockObj)
                {
                    // Waiting ends on an I-frame, which is itself queued, so rendering resumes at
                    // a point that needs no earlier frames.
                    if (this._waitIframe && frame.ContentType.Contains(this._iFrameType))
                    {
                        this._waitIframe = false;
                    }

                    if (!this._waitIframe)
                    {
                        this._framesForRendering.Enqueue(frame);
                    }
                }
            }
            else
            {
                this._framesForRendering.Enqueue(frame);
            }
        }

        private void Start()
        {
            this._cancellationTokenSource = new CancellationTokenSource();

            // The pump loop takes one frame, records statistics, measures how long the frame has
            // waited since ReceivedTime, forwards it and then sleeps. A null from Dequeue skips
            // forwarding and sleeps at the default rate.
            Task.Run(async () =>
            {
                try
                {
                    while (!_cancellationTokenSource.IsCancellationRequested)
                    {
                        var pendingTime = -1;
                        var rawFrame = this._frameQueue.Dequeue();

                        if (rawFrame != null)
                        {
                            this.UpdateStatistics();
                            pendingTime = (int)(DateTime.UtcNow - rawFrame.ReceivedTime).TotalMilliseconds;
                            this.EnqueueFrameToRenderingQueue(rawFrame);
                        }

                        // Cancelling the token during this delay throws TaskCanceledException,
                        // which the catch below reports through ErrorOccurred, and the loop ends.
                        await Task.Delay(this.CalcSleepTime(pendingTime), _cancellationTokenSource.Token);
                    }
                }
                catch (Exception e)
                {
                    this.RaiseErrorOccured(e);
                }
            });
        }

        /// <summary>
        /// Scales the average frame interval by a rate. The rate is 0.7 when no frame was taken.
        /// Otherwise it is 1 plus the relative headroom, scaled by 0.7 when the frame is younger
        /// than the buffer length and doubled when it is older, then clamped to 0.3..2. With a 600
        /// ms buffer and a 30 ms average, a 300 ms wait gives 1 + 0.5*0.7 = 1.35 and 40 ms of
        /// sleep, while a 900 ms wait gives 1 - 1.0, clamped to 0.3, and 9 ms. Only the pump calls
        /// it, so _bufferLengthMs is above zero here.
        /// </summary>
        private int CalcSleepTime(int pendingTime)
        {
            double rate = 0.7;

            if (pendingTime > 0)
            {
                double diff = (this._bufferLengthMs - pendingTime) / this._bufferLengthMs;
                diff *= diff > 0 ? 0.7 : 2;
                rate = 1 + diff;

                if (rate < 0.3) rate = 0.3;
                if (rate > 2) rate = 2;   
            }

            return (int)(this._avgFrameInterval * rate);
        }

        /// <summary>
        /// Runs once per pumped frame; the average is truncated to whole milliseconds for
        /// CalcSleepTime.
        /// </summary>
        private void UpdateStatistics()
        {
            this._stat.AddStatistics(_frameQueue.Count, _framesForRendering.Count);

            double avgInterval;
            if (this._stat.TryGetAvgFrameInterval(out avgInterval))
            {
                this._avgFrameInterval = (int)avgInterval;
            }
        }

        private void RaiseErrorOccured(Exception e)
        {
            ErrorOccurred?.Invoke(e);
        }

        #endregion
    }
}

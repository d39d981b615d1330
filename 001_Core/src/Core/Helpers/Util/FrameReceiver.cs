/*
 * Receives one channel's media over HTTP and splits it into audio and video frames. The
 * constructor starts a thread whose task connects, parses the response with MainParser, sends
 * audio frames to AudioPlayerKeeper and sends video frames to an unbuffered FrameBuffer. After
 * each ended stream or failure it waits 1500 ms and reconnects until StopStream cancels. Consumers
 * pull video with TryGetCurrentFrame, and GetLastFrame hands out the latest non-P video frame
 * once. In archive mode a reconnect resumes from the timestamp of the last frame received.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common.Helpers;
using Common.Parsers;
using Common.Util;
using Core.Helpers.ConnectionParameters;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Common.Sound;

namespace Core.Helpers.Util
{
    public class FrameReceiver
    {
        private readonly Encoding _dataEncoding;
        private readonly FrameBuffer _frameBuffer;
        private readonly ChannelConnectionParams _connectionParams;
        private readonly ILogger _logger;
        private readonly FrameReceiverStat _receiveStat = new FrameReceiverStat();
        private readonly AudioPlayerKeeper _audioPlayerKeeper;
        /// <summary>
        /// Content type marker for H264 frames that depend on earlier ones; any video frame without
        /// it becomes _lastIdependentVideoFrame.
        /// </summary>
        private readonly string _pFrameType = "video, h264, p-frame";
        /// <summary>
        /// Guards _lastIdependentVideoFrame between the receive task and GetLastFrame callers.
        /// </summary>
        private readonly object _lockObj = new object();

        /// <summary>
        /// Set after the first stream that ends with no positive content length, so the login and
        /// password are appended to _url only once.
        /// </summary>
        private bool _headerAuthAttemptFailed;
        private RawFrame _lastIdependentVideoFrame = null;
        /// <summary>
        /// MinValue means no frame has arrived yet; GetWebRequestString then keeps _url even in
        /// archive mode.
        /// </summary>
        private DateTime _lastReceivedFrameTimeUtc = DateTime.MinValue;
        private CancellationTokenSource _cancellationTokenSource;
        private readonly SharedHttpClientProvider _sharedHttpClientProvider;
        private readonly string _videoRequestType;
        /// <summary>
        /// Not readonly because the receive loop appends credentials to it.
        /// </summary>
        private string _url;

        #region Public methods

        public FrameReceiver(
            ChannelConnectionParams param,
            ILogger logger,
            AudioPlayerKeeper audioPlayerKeeper,
            Encoding dataEncoding,
            SharedHttpClientProvider sharedHttpClientProvider)
        {
            this.Id = Guid.NewGuid();
            this._connectionParams = param;
            this._logger = logger;
            this._audioPlayerKeeper = audioPlayerKeeper;
            this._dataEncoding = dataEncoding;
            this._sharedHttpClientProvider = sharedHttpClientProvider;

            // A buffer length of 0 disables FrameBuffer's pacing loop, so each video frame goes
            // straight to its rendering queue. FrameBuffer copies Id here, so frames keep this
            // value even if Id is set later.
            this._frameBuffer = new FrameBuffer(0, param.VideoFormat, Id, _connectionParams.Id);
            this._frameBuffer.ErrorOccurred += this.OnErrorOccurred;
            this._videoRequestType = param.GetRequestType();
            _url = param.GetQueryString(this._videoRequestType);

            // The token source must exist before the thread starts, because the loop reads it at
            // once.
            this._cancellationTokenSource = new CancellationTokenSource();
            // Receiving begins during construction; there is no separate start call.
            new Thread(Start).Start();
        }

        public Guid Id { get; set; }

        public event Action ArchiveEnded;

        public void StopStream()
        {
            // Cancelling ends both receive loops and the reconnect wait; the buffer and the audio
            // player are stopped afterwards.
            this._cancellationTokenSource?.Cancel();


            if (this._frameBuffer != null)
            {
                this.ReleaseFrameBuffer();
            }

            this._audioPlayerKeeper?.StopPlayer();
        }

        /// <summary>
        /// Hands over the latest non-P video frame once: the field is cleared, so a second call
        /// returns null until ProcessVideoFrame stores another.
        /// </summary>
        public RawFrame GetLastFrame()
        {
            lock (this._lockObj)
            {
                if (this._lastIdependentVideoFrame == null)
                {
                    return null;
                }

                RawFrame lastFrame = this._lastIdependentVideoFrame;
                this._lastIdependentVideoFrame = null;

                return lastFrame;
            }
        }

        /// <summary>
        /// Waits up to timeOutMs on FrameBuffer's rendering queue and may return null.
        /// </summary>
        public RawFrame TryGetCurrentFrame(int timeOutMs)
        {
            return this._frameBuffer.DequeueFrame(timeOutMs);
        }

        /// <summary>
        /// Receive statistics come first, followed by the buffer's.
        /// </summary>
        private string GetStaticticsReport()
        {
            string staticticsReport = string.Empty;
            staticticsReport += this._receiveStat.GetStatictics();

            if (this._frameBuffer != null)
            {
                staticticsReport += this._frameBuffer.GetStatictics();
            }

            return staticticsReport;
        }

        public bool TryGetAvgFrameInterval(out double avgFrameInterval)
        {
            return this._frameBuffer.TryGetAvgBufferingFrameInterval(out avgFrameInterval);
        }

        public string GetFrameReceiveStat()
        {
            return this.GetStaticticsReport();
        }

        #endregion

        #region Private methods

        // Методу отдельный тред
        private void Start()
        {
            Task.Run(
                async () =>
                {
                    try
                    {
                        while (!_cancellationTokenSource.IsCancellationRequested)
                        {
                            try
                            {
                                // In archive mode, after at least one frame, this is a fresh URL
                                // starting at the last timestamp; otherwise it is _url, possibly
                                // with credentials added.
                                var requestString = this.GetWebRequestString(_url);
                                var isCorrectUrl = requestString.Contains("https://");
                                HttpResponseMessage webResponse;
                                if (_videoRequestType == "mobile" && !isCorrectUrl )
                                {
                                    _sharedHttpClientProvider.SetAuthorizationHeader(_connectionParams.ServerParams);
                                    webResponse = await _sharedHttpClientProvider.GetAsync(requestString, _connectionParams.ServerParams);
                                }
                                else
                                {
                                    SharedLogic.SharedHttpClient.SetAuthorizationHeader(_connectionParams.ServerParams);
                                    webResponse = await SharedLogic.SharedHttpClient.GetAsync(requestString, _connectionParams.ServerParams);
                                }

                                // A non-success status throws here; the outer catch logs it and
                                // the loop retries after the delay.
                                webResponse.EnsureSuccessStatusCode();

                                // both are IDisposable
                                using (webResponse)
                                using (Stream receiveStream = await webResponse.Content.ReadAsStreamAsync())
                                {
                                    try
                                    {
                                        // Buffer statistics start fresh for each connection.
                                        this._frameBuffer.ClearStatistics();

                                        var parser = new MainParser(receiveStream, _dataEncoding);

                                        // Frames are read until cancellation; a false result from
                                        // ProcessData ends the connection only when the parser
                                        // reports no positive ContentLength, and otherwise reading
                                        // continues.
                                        while (!_cancellationTokenSource.IsCancellationRequested)
                                        {
                                            // The stream ended: the first time the login goes into the URL,
                                            // and each time the connection is made again.
                                            if (!this.ProcessData(parser) && parser.ContentLength <= 0)
                                            {
                                                // The flag makes the credential append a one-time
                                                // step; later endings just break and reconnect.
                                                if (!_headerAuthAttemptFailed)
                                                {
                                                    this._headerAuthAttemptFailed = true;
                                                    _url += "&login=" + Uri.EscapeDataString(_connectionParams.ServerParams.User ?? string.Empty)
                                                        + "&password=" + Uri.EscapeDataString(_connectionParams.ServerParams.Password ?? string.Empty);
                                                }

                                                // Leaving the loop disposes the response and the
                                                // stream; the outer loop then waits and reconnects.
                                                break;
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Parsing errors are logged and the connection is dropped;
                                        // the outer loop reconnects after the delay.
                                        string errorTitle = string.Format(
                                            "ParseDataFrame, channelName = {0} ({1}); format: {2}",
                                            this._connectionParams.Name, this._connectionParams.Id,
                                            this._connectionParams.VideoFormat);
                                        _logger.LogError(
                                            e, "ccc47edd-5174-453c-bbef-0641103a08f2", errorTitle);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                string errorTitle = string.Format(
                                    "CreateConnection, channelName = {0} ({1}); format: {2}",
                                    this._connectionParams.Name, this._connectionParams.Id,
                                    this._connectionParams.VideoFormat);
                                _logger.LogError(
                                    e, "3e0530a3-134a-47a7-87a7-8be8f9c07840", errorTitle);
                            }

                            // If recieve task canceled - no delay
                            if (!_cancellationTokenSource.IsCancellationRequested)
                            {
                                // Cancelling during this wait throws, which jumps to the outermost
                                // catch, logs and ends the task.
                                await Task.Delay(1500, _cancellationTokenSource.Token);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        var errorTitle = string.Format(
                            "Error while receiving frames, channelName = {0} ({1}); format: {2}",
                            this._connectionParams.Name, this._connectionParams.Id,
                            this._connectionParams.VideoFormat);
                        _logger.LogError(
                            e, "14f4cd0c-4e1d-4166-8c8d-a72cc1aa505a", errorTitle);
                    }
                }, _cancellationTokenSource.Token);
        }

        /// <summary>
        /// Building the URL from the last received time lets an archive reconnect continue where
        /// the previous stream stopped instead of restarting.
        /// </summary>
        private string GetWebRequestString(string url)
        {
            if (this._connectionParams.VideoMode == VideoModeTypes.Archive &&
                _lastReceivedFrameTimeUtc != DateTime.MinValue)
            {
                var archiveConnectParams = this.CreateArchiveConnectionParams();

                return archiveConnectParams.GetQueryString(_videoRequestType);
            }

            return url;
        }

        private ArchiveConnectionParams CreateArchiveConnectionParams()
        {
            var connectParams = this._connectionParams.ChannelParams;
            var serverParams = this._connectionParams.ServerParams;
            var videoParams = this._connectionParams.VideoParams;
            var audioParams = this._connectionParams.AudioParams;
            // Speed and direction carry over when the current params are archive params; otherwise
            // normal speed forward is used.
            var archiveParams = this._connectionParams as ArchiveConnectionParams;

            return new ArchiveConnectionParams(
                connectParams,
                serverParams,
                videoParams,
                audioParams,
                new ArchivePlayingParams(
                    this._lastReceivedFrameTimeUtc, archiveParams?.Speed ?? ArchiveSpeedValue.Speed1, archiveParams?.IsArchiveForward ?? true));
        }

        /// <summary>
        /// Returns true only when a frame was read, its timestamp parsed and it is not the
        /// end-of-archive marker. A null from GetNextData, an unparsable timestamp or the end of
        /// the archive returns false, which lets Start end the connection when ContentLength is not
        /// positive.
        /// </summary>
        private bool ProcessData(MainParser parser)
        {
            byte[] frameBytes = parser.GetNextData();
            if (frameBytes != null)
            {
                var timeStamp = this.ParseTimeStamp(parser.FrameTimeStamp, parser.BinaryFrameTimestamp, parser.EndArchive);
                if (!timeStamp.HasValue)
                {
                    return false;
                }

                // End of archive is checked after the timestamp, which ParseTimeStamp reads from
                // the text field in this case; the marker frame itself is not delivered.
                if (parser.EndArchive)
                {
                    this.ArchiveEnded?.Invoke();
                    return false;
                }

                this._receiveStat.AddReceiveStat(frameBytes.Length);

                // Saved before anything else uses the frame, so an archive reconnect resumes from
                // this frame's time.
                this._lastReceivedFrameTimeUtc = timeStamp.Value;
                // This compares against the last non-P video frame, which the current frame has
                // not yet replaced.
                this.CalculateDelay(timeStamp.Value);

                var codecInitData = parser.CodecInitDataBytes != null ? new ByteDataChunk(parser.CodecInitDataBytes) : null;

                // ReceivedTime is the local UTC arrival time, which FrameBuffer's pacing uses to
                // measure waiting time.
                var rawFrame = new RawFrame(new ByteDataChunk(frameBytes), codecInitData, parser.ContentType, timeStamp.Value, DateTime.UtcNow);

                if (rawFrame.ContentType.Contains("audio"))
                {
                    // Audio errors are logged and swallowed, so the receive loop keeps running.
                    try
                    {
                        var audioFrame = new AudioFrameInfo(rawFrame);
                        _audioPlayerKeeper.EnqueueAudioFrame(rawFrame, audioFrame);
                    }
                    catch(Exception e)
                    {
                        this._logger.LogError(e, "27BCE604-DA4D-47BA-9B79-7322F3D85484", "Обработка звукового кадра");
                    }
                }
                else
                {
                    this.ProcessVideoFrame(rawFrame);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// A binary stamp is used unless the frame ends the archive or no binary stamp was sent. A
        /// text stamp must match dd.MM.yyyy H:mm:ss exactly and is read as UTC; a mismatch gives
        /// null. A binary stamp is the long form accepted by DateTime.FromBinary; a parse failure
        /// is logged and gives null.
        /// </summary>
        private DateTime? ParseTimeStamp(string timeStamp, string binaryTimeStamp, bool endArchive = false)
        {
            if (endArchive || binaryTimeStamp == null)
            {
                DateTime timeValue;
                // dd.MM.yyyy H:mm:ss
                if (DateTime.TryParseExact(timeStamp, "dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out timeValue))
                {
                    return timeValue;
                }

                return null;
            }

            try
            {
                return DateTime.FromBinary(long.Parse(binaryTimeStamp));
            }
            catch (Exception e)
            {
                _logger.LogError(e, "2c4f4627-73f3-4977-a752-ed3126e314ba", "fail parse binary archive time stamp");
            }

            return null;
        }

        /// <summary>
        /// Records the gap in milliseconds between this frame's timestamp and the stored non-P
        /// video frame's timestamp, so frames at t and t+40 ms add 40. Nothing is recorded before
        /// the first such frame exists.
        /// </summary>
        private void CalculateDelay(DateTime timeStampFromBinary)
        {
            if (this._lastIdependentVideoFrame != null &&
                this._lastIdependentVideoFrame.TimeStamp != DateTime.MinValue)
            {
                double deltaMs = (timeStampFromBinary - this._lastIdependentVideoFrame.TimeStamp).TotalMilliseconds;

                this._receiveStat.AddDelayStat(deltaMs);
            }
        }

        private void ProcessVideoFrame(RawFrame videoFrame)
        {
            lock (this._lockObj)
            {
                // Every video frame that is not a P-frame is stored, including I-frames and MJPEG
                // frames.
                if (!videoFrame.ContentType.Contains(_pFrameType))
                    _lastIdependentVideoFrame = videoFrame;

                this._frameBuffer.Add(videoFrame);
            }
        }

        /// <summary>
        /// Unsubscribing after Stop keeps a late buffer error from reaching this receiver's logger.
        /// </summary>
        private void ReleaseFrameBuffer()
        {
            this._frameBuffer.Stop();
            this._frameBuffer.ErrorOccurred -= this.OnErrorOccurred;
        }

        private void OnErrorOccurred(Exception exception)
        {
            this._logger.LogError(exception, "F49F0442-0131-45AD-B596-C4032A588BE4", " FrameBuffer");
        }

        #endregion
    }
}

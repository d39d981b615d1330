/*
 * Drives an Android MediaCodec H.264 decoder that renders straight to a Surface. The constructor
 * reads the frame size and creates the codec, and StartMediaCodec must then configure and start it
 * before Decoding runs. Decoding is a blocking loop on the caller's thread. Each pass feeds NAL
 * units pulled from the INalUnitDataProvider into input buffers, then drains one output buffer to
 * the surface and raises FrameDrawn. Stop, called from another thread, clears the active flag to
 * end the loop. If release was requested, the decoding thread stops and releases the codec after
 * the loop exits.
 */
using System;
using System.Drawing;
using System.Threading;
using Android.Media;
using Android.Views;
using Common.Helpers;
using Core.Helpers.Util;
using Java.Nio;
using Manager;

namespace Brirarel.Util.H264
{
    public class H264Decoder
    {
        /// <summary>
        /// The timeout is in microseconds, so this is 1 ms; an unavailable input buffer does not
        /// hold up the output side for long.
        /// </summary>
        private const long DequeueBufferTimeoutUs = 1000;
        private readonly MediaCodec.BufferInfo _bufferInfo = new MediaCodec.BufferInfo();
        private readonly MediaCodec _codec;
        private readonly INalUnitDataProvider _dataSource;
        private readonly DecoderStatictics _decoderStatictics = new DecoderStatictics();
        /// <summary>
        /// One instance is updated and passed to every FrameDrawn handler, so its values change
        /// with each later frame.
        /// </summary>
        private readonly OutputFrameInfo _frameInfo = new OutputFrameInfo(VideoStreamFormat.H264);
        private readonly MediaFormat _mediaFormat;
        private readonly Surface _surface;
        /// <summary>
        /// Indexed by the index that DequeueInputBuffer returns; it is filled only by the public
        /// StartMediaCodec.
        /// </summary>
        private ByteBuffer[] _inputBuffers;
        /// <summary>
        /// Volatile because Stop writes it from another thread and Decoding reads it after its
        /// loop.
        /// </summary>
        private volatile bool _releaseResources;
        /// <summary>
        /// Starts inactive so that the guard in Decoding lets the first call through.
        /// </summary>
        private StreamActiveStatus _streamActiveStatus = new StreamActiveStatus {StreamActive = false};

        public H264Decoder(MediaFormat mediaFormat, Surface surface, INalUnitDataProvider dataSource)
        {
            var height = mediaFormat.GetInteger(MediaFormat.KeyHeight);
            var width = mediaFormat.GetInteger(MediaFormat.KeyWidth);
            // The cast makes this a double division: 1920x1080 gives 1.777..., not the integer 1.
            _frameInfo.SetWidthOnHeightRatio((double) width / height);
            _frameInfo.SetFrameSize(width, height);
            _mediaFormat = mediaFormat;
            _surface = surface;
            _dataSource = dataSource;

            // Only creates the codec; it stays unconfigured until StartMediaCodec.
            _codec = MediaCodec.CreateDecoderByType("video/avc");
        }

        public event Action<OutputFrameInfo> FrameDrawn;
        public Guid ReceiverId { get; set; }
        public Size MaxDecodedSize { get; private set; }

        public void StartMediaCodec()
        {
            StartMediaCodec(_mediaFormat, _surface);
            // Input buffers can be fetched only from a started codec, so this must follow the
            // start.
            _inputBuffers = _codec.GetInputBuffers();
        }

        public void Decoding(StreamActiveStatus streamActiveStatus)
        {
            // A second call while a loop is already running returns at once, so two loops never
            // share one codec.
            if (_streamActiveStatus.StreamActive)
                return;

            _releaseResources = false;
            // Keeps the caller's status object, so clearing its StreamActive, as Stop does, ends
            // this loop.
            _streamActiveStatus = streamActiveStatus;

            while (_streamActiveStatus.StreamActive)
            {
                ProcessInputInformation();
                ProcessOutputInformation();
            }

            // Stopping and releasing here, after the loop, means the codec is torn down only once
            // this thread has stopped calling into it.
            if (_releaseResources)
                ReleaseResources();
        }

        public void Stop(bool releaseResources)
        {
            _releaseResources = releaseResources;
            StopDecoding();
        }

        public string GetDecodeStatistics()
        {
            var inputStat = _decoderStatictics.GetInputStatistics();
            var outputStat = _decoderStatictics.GetOutputStatistics();
            return inputStat + outputStat;
        }

        private void StopDecoding()
        {
            // Only clears the flag, and the loop sees it at its next check. The queue and
            // statistics are emptied so a restart begins fresh.
            _streamActiveStatus.StreamActive = false;
            _dataSource.ClearNalUnitQueue();
            _decoderStatictics.ResetStatistics();
        }

        private void ReleaseResources()
        {
            try
            {
                // Each step has its own try, so a failed Stop still lets Release run; both
                // failures are logged, not thrown.
                _codec?.Stop();
            }
            catch (Exception ex)
            {
                AndroidApplicationManager.Log?.LogError(ex, "F149ED33-B2D6-4C5F-8A80-02EA1D82074F", "Error while trying to stop codec");
            }

            try
            {
                _codec?.Release();
            }
            catch (Exception ex)
            {
                AndroidApplicationManager.Log?.LogError(ex, "AC798DCE-83B3-495C-9477-E5CF5C55CEB0", "Error while trying to release codec");
            }
        }

        private void StartMediaCodec(MediaFormat mediaFormat, Surface surface)
        {
            try
            {
                var capabilities = _codec.CodecInfo.GetCapabilitiesForType("video/avc");
                // Upper bounds of the supported width and height ranges. They are stored before
                // Configure so that the failure path can compare against them.
                var maxSizeW = capabilities.VideoCapabilities.SupportedWidths.Upper;
                var maxSizeH = capabilities.VideoCapabilities.SupportedHeights.Upper;
                MaxDecodedSize = new Size((int) maxSizeW, (int) maxSizeH);

                // A null crypto object and flag 0 configure decoding, not encoding, with output
                // going to the given surface.
                _codec.Configure(mediaFormat, surface, null, 0);
                _codec.Start();
            }
            catch (Exception ex)
            {
                // The codec that failed to start is freed before the failure is reported.
                ReleaseResources();

                // Example: a 3840x2160 frame against a 1920x1088 limit becomes
                // UnsupportedDecodingModeException. Any other failure becomes H264DecoderException
                // carrying the codec's message.
                if (_frameInfo.FrameSize.Height > MaxDecodedSize.Height || _frameInfo.FrameSize.Width > MaxDecodedSize.Width)
                    throw new UnsupportedDecodingModeException(
                        $"Too big frame size ({_frameInfo.FrameSize.Width}x{_frameInfo.FrameSize.Height}). Max supported size is {MaxDecodedSize.Width}x{MaxDecodedSize.Height}");

                throw new H264DecoderException("Decoder initialization failed: " + ex.Message);
            }
        }

        private void ProcessInputInformation()
        {
            var inputBufferIndex = -1;

            try
            {
                // Checked again because Stop may have cleared the flag after the loop's own test.
                if (_streamActiveStatus.StreamActive)
                    inputBufferIndex = _codec.DequeueInputBuffer(DequeueBufferTimeoutUs);
            }
            catch (Java.Lang.IllegalStateException)
            {
            }
            catch (Exception ex)
            {
                AndroidApplicationManager.Log.LogError(ex, "755d20f7-e21a-431d-91ff-fd0a1304a4cc", "Извлечение входного буфера кодека ");
            }

            // -1 (a timeout, an inactive stream or a caught exception) means nothing is fed on
            // this pass.
            if (inputBufferIndex >= 0)
                PutDataInInputBuffer(inputBufferIndex);
        }

        private void PutDataInInputBuffer(int inputBufferIndex)
        {
            // In H264DecoderHelper this first reads at most one raw frame, waiting up to 1000 ms,
            // and then dequeues a unit.
            var nalUnit = _dataSource.GetNalUnit();
            ReceiverId = nalUnit.ReceiverId;

            // A dequeued input buffer that gets no data here is returned to the codec empty.
            if (nalUnit.IsNull || !_streamActiveStatus.StreamActive)
            {
                try
                {
                    // Zero length, zero time and no flags: the buffer is not marked end-of-stream,
                    // so decoding continues.
                    _codec.QueueInputBuffer(inputBufferIndex, 0, 0, 0, 0);
                }
                catch (Java.Lang.IllegalStateException)
                {
                }

                return;
            }

            EnqueueInputBufferInCodecQueue(inputBufferIndex, nalUnit.DataChank);
            // Records the timestamp of the latest unit fed in, not of the frame drawn later. The
            // codec itself always receives presentation time 0.
            _frameInfo.SetFrameTimeStamp(nalUnit.TimeStamp);
            _decoderStatictics.AddInputStatictics();
        }

        private void EnqueueInputBufferInCodecQueue(int inputBufferIndex, Common.Util.ByteDataChunk dataChank)
        {
            try
            {
                var inputBuffer = _inputBuffers[inputBufferIndex];
                // Clear resets position and limit so that Put writes from index 0. The codec is
                // then told offset 0 and the chunk's length, and any failure is logged.
                inputBuffer.Clear();
                inputBuffer.Put(dataChank.Buffer, dataChank.BeginOffset, dataChank.Length);
                _codec.QueueInputBuffer(inputBufferIndex, 0, dataChank.Length, 0, 0);
            }
            catch (Exception ex)
            {
                AndroidApplicationManager.Log.LogError(ex, "fcf3a5e0-f554-4605-bd58-c81090f9e9af", "Помещение входного буфера в очередь кодека ");
            }
        }

        private void ProcessOutputInformation()
        {
            if (!_streamActiveStatus.StreamActive)
                return;

            var statusOutputBuffer = GetOutputSatus();

            switch (statusOutputBuffer)
            {
                // Output goes to the surface and buffers are released by index, so format and
                // buffer-set changes need no action.
                case MediaCodec.InfoOutputFormatChanged:
                case MediaCodec.InfoOutputBuffersChanged:
                    return;

                case MediaCodec.InfoTryAgainLater:
                    // Nothing is decoded yet; the 5 ms pause stops the loop from spinning.
                    Thread.Sleep(5);
                    return;

                default:
                    // Every other value is a non-negative output buffer index.
                    FrameRendered(statusOutputBuffer);
                    break;
            }
        }

        private int GetOutputSatus()
        {
            // Defaults to try-again, so an inactive stream or an exception leads to the short
            // sleep branch.
            var ret = MediaCodec.InfoTryAgainLater;

            try
            {
                if (_streamActiveStatus.StreamActive)
                    ret = _codec.DequeueOutputBuffer(_bufferInfo, 0);
            }
            catch (Exception ex)
            {
                AndroidApplicationManager.Log.LogError(ex, "d0d317b0-e8cc-44d9-8dd1-5bdf78d63bd6", "Извлечние выходного буфера кодека");
            }

            return ret;
        }

        private void FrameRendered(int outputBufferIndex)
        {
            _decoderStatictics.AddOutputStatictics();
            // true sends the buffer to the surface. The output time is recorded just before this.
            _codec.ReleaseOutputBuffer(outputBufferIndex, true);
            RaiseFrameDrawnEvent();
        }

        private void RaiseFrameDrawnEvent()
        {
            var frameInfo = GetOutputFrameInfo();
            FrameDrawn?.Invoke(frameInfo);
        }

        private OutputFrameInfo GetOutputFrameInfo()
        {
            // The average is copied in only while the output statistics are actual; otherwise the
            // previous value stays.
            if (_decoderStatictics.TryGetAvgFramesRenderingInterval(out var interval))
                _frameInfo.SetAvgFramesRenderingInterval(interval);

            _frameInfo.ReceiverId = ReceiverId;

            return _frameInfo;
        }
    }
}

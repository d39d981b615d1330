/*
 * Feeds HEVC frames into an Android MediaCodec decoder that renders onto the given Surface. The
 * first frame whose codec init info carries VPS, SPS and PPS creates and starts the codec and
 * launches a long-running task; frames passed in before that are dropped. Later frames go onto a
 * queue. The task loop takes a free input buffer, copies the next queued frame's NAL units into
 * it, queues it, and renders a ready output buffer. Dispose cancels the loop, and the loop's
 * finally block stops and releases the codec.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Common.Util;
using Android.Media;
using Android.Views;
using Core.Helpers.Logging;
using Core.Helpers.Video.Hevc;
using Java.Nio;

namespace Brirarel.Util.Hevc
{
    public class HevcDecoder : IDisposable
    {
        #region Private Fields

        private readonly ILogger _logger;
        private readonly Surface _surface;
        private Task _decodingTask;
        /// <summary>
        /// Becomes true once the codec has started. After that, DecodeFrame only enqueues and never
        /// builds a second codec, even if the loop ends.
        /// </summary>
        private volatile bool _decodingTaskStarted;
        private readonly MediaCodec.BufferInfo _bufferInfo = new MediaCodec.BufferInfo();
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Hands frames from DecodeFrame callers to the decoding task.
        /// </summary>
        private readonly DataQueue<HevcFrameWrapper> _framesQueueToDecoding = new DataQueue<HevcFrameWrapper>(100, false, false);

        #endregion

        #region Public Properties

        #region Public Events

        /// <summary>
        /// Raised on the DecodeFrame caller's thread when the codec starts, with the width and
        /// height parsed from the SPS.
        /// </summary>
        public event Action<Size> VideoResolutionReceived;
        /// <summary>
        /// This event and FramesDecodingFailed are raised on the decoding task's thread.
        /// </summary>
        public event Action<DateTime> FrameDecoded;
        public event Action FramesDecodingFailed;

        #endregion

        #endregion

        #region Constructors

        public HevcDecoder(Surface surface, ILogger logger)
        {
            _surface = surface;
            _logger = logger;
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            // The loop sees cancellation at its next iteration. If no task was ever started, no
            // codec exists, so nothing needs releasing.
            _cancellationTokenSource.Cancel();
            _framesQueueToDecoding.Clear();
        }

        public void DecodeFrame(HevcFrameWrapper frame)
        {
            if (_decodingTaskStarted)
            {
                _framesQueueToDecoding.Enqueue(frame);
                return;
            }

            var decodingProcessStarted = TryStartDecodingProcess(frame);
            if (decodingProcessStarted)
            {
                _decodingTaskStarted = true;
                // The init frame is enqueued after the codec starts, so it is also the first frame
                // decoded.
                _framesQueueToDecoding.Enqueue(frame);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the total bytes written, which the caller uses as the input size. A null frame
        /// gives 0.
        /// </summary>
        private static int PutFrameToInputCodecBuffer(HevcFrameWrapper frame, ByteBuffer inputBuffer)
        {
            var frameDataSize = 0;

            if (frame == null)
                return frameDataSize;

            foreach (HevcNalUnit nalUnit in frame.FramePartsNalUnits)
            {
                inputBuffer.Put(nalUnit.Data.Buffer, nalUnit.Data.BeginOffset, nalUnit.Data.Length);
                frameDataSize += nalUnit.Data.Length;
            }
             
            return frameDataSize;
        }

        private bool TryStartDecodingProcess(HevcFrameWrapper initFrame)
        {
            if (!TryCreateHevcDecoder(initFrame, out var codec))
                return false;

            var token = _cancellationTokenSource.Token;

            // LongRunning asks for a dedicated thread, because the loop blocks and sleeps until
            // cancelled.
            _decodingTask = new Task(() => DecodeFramesInLoop(token, codec), token, TaskCreationOptions.LongRunning);
            _decodingTask.Start();

            return true;
        }

        private bool TryCreateHevcDecoder(HevcFrameWrapper initFrame, out MediaCodec codec)
        {
            codec = null;

            var codecInitInfo = initFrame.CodecInitInfo;

            var nalUnitSps = codecInitInfo?.Sps;
            var nalUnitPps = codecInitInfo?.Pps;
            var nalUnitVps = codecInitInfo?.Vps;
            // If any parameter set is missing, this returns false and the frame is dropped. The
            // next DecodeFrame call tries again.
            if (nalUnitSps == null || nalUnitPps == null || nalUnitVps == null)
                return false;

            try
            {
                codec = MediaCodec.CreateDecoderByType("video/hevc");

                var frameResolution = HevcFrameResolutionParser.ParseFrameResolutionFromSps(nalUnitSps.GetNalUnitPayloadWithoutMarker());

                var mediaFormat = MediaFormat.CreateVideoFormat("video/hevc", frameResolution.Width, frameResolution.Height);

                // MediaCodec expects the HEVC csd-0 buffer to hold VPS, SPS and PPS concatenated
                // in that order.
                var addictionalRawBytes = DataHelper.ConcatByteDataChunks(DataHelper.ConcatByteDataChunks(nalUnitVps.Data, nalUnitSps.Data), nalUnitPps.Data).GetDataBytesCopy();
                mediaFormat.SetByteBuffer("csd-0", ByteBuffer.Wrap(addictionalRawBytes));

                codec.Configure(mediaFormat, _surface, null, 0);
                codec.Start();

                VideoResolutionReceived?.Invoke(frameResolution);

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "bf9f6571-a1d9-40f6-9442-d7d92db88251", "Couldn't to initialize Hevc codec");
                // The codec is null if CreateDecoderByType threw; ReleaseCodec accepts null.
                ReleaseCodec(codec);
                codec = null;

                return false;
            }
        }

        private void DecodeFramesInLoop(CancellationToken cancellationToken, MediaCodec codec)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    // The wait is 1000 microseconds. If no input buffer is free, a pending output
                    // buffer is rendered, otherwise the loop waits 50 ms before retrying.
                    var inputBufferIndex = codec.DequeueInputBuffer(1000);
                    if (inputBufferIndex < 0)
                    {
                        var pendingOutputIndex = codec.DequeueOutputBuffer(_bufferInfo, 0);
                        if (pendingOutputIndex >= 0)
                        {
                            codec.ReleaseOutputBuffer(pendingOutputIndex, true);
                            continue;
                        }

                        Thread.Sleep(50);
                        continue;
                    }

                    var inputBuffer = codec.GetInputBuffer(inputBufferIndex);
                    inputBuffer.Clear();

                    // When Dequeue gives null, nothing is written and a zero-length input is
                    // queued.
                    var frame = _framesQueueToDecoding.Dequeue(1000);

                    var dataSize = PutFrameToInputCodecBuffer(frame, inputBuffer);
                    // Queued with presentation time 0 and no flags.
                    codec.QueueInputBuffer(inputBufferIndex, 0, dataSize, 0, 0);

                    // A non-blocking poll that drains at most one output per input. Any outputs
                    // left over are rendered in the no-input branch above.
                    var outputBufferIndex = codec.DequeueOutputBuffer(_bufferInfo, 0);

                    if (outputBufferIndex >= 0)
                    {
                        // Passing true renders the buffer to the Surface given to Configure.
                        codec.ReleaseOutputBuffer(outputBufferIndex, true);

                        if (frame != null)
                            FrameDecoded?.Invoke(frame.TimeStampUtc);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "6e5fd8a9-80a5-46bc-ac24-773a57319553", "Failed Hevc frames decoding.");
                // The loop ends here for good. _decodingTaskStarted stays true, so later frames
                // are only queued.
                FramesDecodingFailed?.Invoke();
            }
            finally
            {
                ReleaseCodec(codec);
            }
        }

        /// <summary>
        /// Stop and Release sit in separate try blocks, so Release still runs when Stop throws.
        /// </summary>
        private void ReleaseCodec(MediaCodec codec)
        {
            try
            {
                codec?.Stop();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "b1a1cc8e-35d3-41d6-ba42-b0d41c158b31", "The error occurred while stopping native codec.");
            }

            try
            {
                codec?.Release();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "2a3d36cb-292d-405c-9e5e-fa2765864db7", "The error occurred while releasing native codec.");
            }
        }

        #endregion
    }
}

/*
 * Connects a raw frame source to H264Decoder. A background worker started by SetRawFrameDataSource
 * reads raw frames and splits their NAL units: SPS/PPS go to H264InitInfo and video units go to a
 * queue. When H264InitInfo produces a MediaFormat, the callback replaces the decoder on whichever
 * thread parsed those units. The worker then runs the decoder's blocking Decoding, which pulls
 * units back through GetNalUnit, and that call parses further frames. Drawn-frame events are
 * forwarded and combined with the source's frame interval in DecoderPerfomanceCalculator to report
 * resource shortage.
 */
using System;
using System.Drawing;
using System.Threading;
using Android.Media;
using Android.Views;
using Common.Helpers;
using Core.Helpers.Util;
using Manager;
using ChannelConnectionParams = Common.Helpers.ChannelConnectionParams;

namespace Brirarel.Util.H264
{
    public class H264DecoderHelper : INalUnitDataProvider
    {
        private Common.Util.IRawFrameProvider _dataProvider;
        private H264Decoder _decoder;
        private CancellationTokenSource _decodingCancellationTokenSource;
        private readonly object _decodingLocker = new object();
        private readonly H264InitInfo _initInfo = new H264InitInfo();
        /// <summary>
        /// Holds video NAL units between parsing and the decoder; it is created with 30.
        /// </summary>
        private readonly Common.Util.DataQueue<H264NalUnit> _nalUnitsQueue = new Common.Util.DataQueue<H264NalUnit>(30);
        private DecoderPerfomanceCalculator _performanceCalculator;
        private Surface _surface;

        public H264DecoderHelper()
        {
            // Subscribed once for the helper's lifetime, and the handler runs synchronously inside
            // ProcessInitData.
            _initInfo.MediaFormatCreated += MediaFormatReceived;
        }

        public event Action<Size> FrameResolutionReceived;
        public event Action FrameFormatIsToBigForDeviceReceived;
        public event Action<OutputFrameInfo> OnFrameDrawn;
        public event Action NotEnoughResourcesForDecoding;

        public Size MaxDecodedSize { get; set; }
        public ChannelConnectionParams ConnectionParams { get; set; }

        public H264NalUnit GetNalUnit()
        {
            // Reading here keeps the queue filled while the decoder loop occupies the worker,
            // since HelperDoWork reads frames itself only when no decoder exists.
            var frame = _dataProvider.GetRawFrame(1000);
            if (frame != null) ProcessRawFrame(frame);

            // An empty queue yields a NullH264NalUnit, and the decoder answers it by returning its
            // input buffer empty.
            return _nalUnitsQueue.Dequeue() ?? new NullH264NalUnit();
        }

        public void ClearNalUnitQueue()
        {
            _nalUnitsQueue.Clear();
        }

        public void SetRawFrameDataSource(Common.Util.IRawFrameProvider dataSource)
        {
            // Stops the decoder with release and cancels the previous worker before starting a new
            // one; the shared lock makes the new thread wait until the old one has left.
            _decoder?.Stop(true);
            _decodingCancellationTokenSource?.Cancel();
            _dataProvider = dataSource;
            _decodingCancellationTokenSource = new CancellationTokenSource();

            // A background thread does not keep the process alive on its own.
            var thread = new Thread(HelperDoWork) {IsBackground = true, Name = "H.264_DecoderHelperThread"};

            // The token is passed as the thread's start object and unboxed in HelperDoWork.
            thread.Start(_decodingCancellationTokenSource.Token);
        }

        public void SetSurface(Surface surface)
        {
            _surface = surface;
        }

        public void Clear(bool releaseResources)
        {
            // Stop comes first, so a worker blocked in Decoding leaves that loop and then sees the
            // cancellation.
            _decoder?.Stop(releaseResources);
            _decodingCancellationTokenSource?.Cancel();

            _decodingCancellationTokenSource = null;

            // When resources are kept, the stored SPS/PPS stay, so identical parameter sets
            // arriving again raise no new MediaFormat.
            if (!releaseResources)
                return;

            _initInfo?.Clear();
        }

        private void HelperDoWork(object cancTokenObject)
        {
            var cancelationToken = (CancellationToken) cancTokenObject;

            lock (_decodingLocker)
            {
                try
                {
                    Thread.Sleep(300);

                    while (!cancelationToken.IsCancellationRequested)
                    {
                        // Until a decoder exists the worker reads frames itself, so that parameter
                        // sets reach H264InitInfo.
                        if (_decoder == null)
                        {
                            var frame = _dataProvider.GetRawFrame(1000);
                            if (frame != null) ProcessRawFrame(frame);
                        }
                        else { _decoder.Decoding(new StreamActiveStatus { StreamActive = true }); }
                    }
                }
                catch (Exception ex)
                {
                    AndroidApplicationManager.Log.LogError(ex, "d3bdcd35-cb22-4999-b9cf-a053862fadde", "DecoderHelper_DoWork");
                }

                // Cleared under the lock on exit, so a worker waiting on the lock starts without a
                // decoder.
                _decoder = null;
            }
        }

        private void ProcessRawFrame(RawFrame rawFrame)
        {
            // Only H264Frame carries NAL units; any other frame is ignored.
            if (!(rawFrame is H264Frame h264Frame))
                return;

            foreach (var nalUnit in h264Frame.NalUnits)
            {
                // Each unit gets its frame's receiver id, which the decoder copies into the frame
                // info it reports.
                nalUnit.ReceiverId = rawFrame.ReceiverId;

                // Units that are neither init info nor video data are dropped.
                if (H264Helper.IsInitInfo(nalUnit.Type))
                    _initInfo.ProcessInitData(nalUnit);
                else if (H264Helper.IsVideoData(nalUnit.Type))
                    _nalUnitsQueue.Enqueue(nalUnit);
            }
        }

        private void MediaFormatReceived(MediaFormat mediaFormat, Size frameSize)
        {
            RaiseFrameResolutionReceived(frameSize);

            // The old decoder is unhooked first so it can no longer forward frames. If it is
            // inside Decoding, that loop exits and releases the codec on its own thread.
            if (_decoder != null)
            {
                _decoder.FrameDrawn -= ProcessFrameDrawnEvent;
                _decoder.Stop(true);
            }

            // On failure _decoder stays null, and no handler or calculator is created.
            if (TryCreateH264Decoder(mediaFormat, _surface))
            {
                _decoder.FrameDrawn += ProcessFrameDrawnEvent;
                CreateDecodePerformanceCalculator();
            }
        }

        private void CreateDecodePerformanceCalculator()
        {
            // A new calculator for each decoder, so the ten-second timer starts over.
            _performanceCalculator = new DecoderPerfomanceCalculator();
            _performanceCalculator.NotEnoughReources += RaiseNotEnoughResources;
        }

        private void FailedCreateDecoder()
        {
            RaiseNotEnoughResources();
        }

        private bool TryCreateH264Decoder(MediaFormat mediaFormat, Surface surface)
        {
            try
            {
                _decoder = new H264Decoder(mediaFormat, surface, this);
                _decoder.StartMediaCodec();
            }
            catch(H264DecoderException ex)
            {
                AndroidApplicationManager.Log.LogError(ex, "8f4d1a3c-57e4-416c-ba7c-17af59453b0b", $"fail create h264 decoder for channel {ConnectionParams.Name}");
                _decoder = null;
                // A codec that fails to start is reported as a lack of resources.
                FailedCreateDecoder();
            }
            catch (UnsupportedDecodingModeException ex)
            { 
                AndroidApplicationManager.Log.LogError(ex, "874d1a3c-57e4-416c-ba7c-17af59453b0b", $"fail create h264 decoder for channel {ConnectionParams.Name} because decoding frame size is too big");
                // The limit is read from the failed decoder before it is dropped, so handlers of
                // the event can read MaxDecodedSize.
                MaxDecodedSize = _decoder.MaxDecodedSize;
                _decoder = null;
                FrameFormatIsToBigForDeviceReceived?.Invoke();
            }

            // False after the oversize or init failure: the failed decoder, already released, is
            // dropped, so the worker waits for the next SPS/PPS instead of decoding with it.
            return _decoder != null;
        }

        private void ProcessFrameDrawnEvent(OutputFrameInfo frameInfo)
        {
            RaiseFrameDrawnEvent(frameInfo);

            // Updated only when the source has a current average frame interval. The calculator
            // compares it with the decoder's rendering average.
            if (_dataProvider.TryGetAvgFrameInterval(out var frameInterval))
                _performanceCalculator.UpdateStatistics(frameInterval, frameInfo.AvgFramesRenderingInterval);
        }

        private void RaiseFrameDrawnEvent(OutputFrameInfo frameInfo)
        {
            OnFrameDrawn?.Invoke(frameInfo);
        }

        private void RaiseNotEnoughResources()
        {
            NotEnoughResourcesForDecoding?.Invoke();
        }

        private void RaiseFrameResolutionReceived(Size frameSize)
        {
            FrameResolutionReceived?.Invoke(frameSize);
        }
    }
}

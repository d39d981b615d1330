/*
 * Runs a long-running task that pulls raw frames from an ActiveCamera, keeps only those whose
 * content type marks an HEVC I-frame or P-frame, and raises FrameReceived with a HevcFrameWrapper.
 * Frame data is split at three-byte start codes into NAL units, dropping parameter-set types. For
 * I-frames, the codec init data is split at four-byte start codes to collect VPS, SPS and PPS.
 * Stopping cancels the loop's token, unsubscribes from the camera and stops it. When the camera
 * reports the end of an archive, receiving stops and LastFrameMarkReceived reports the timestamp
 * of the last processed frame.
 */
using Common.Helpers;
using Common.Util;
using Core.Helpers.Logging;
using Core.Helpers.Util;
using Core.Helpers.VideoPlayer;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Helpers.Video.Hevc
{
    public class HevcStreamSource : IVideoStreamSource<HevcFrameWrapper>
    {
        public event Action<HevcFrameWrapper> FrameReceived;
        public event Action<DateTime> LastFrameMarkReceived;

        public DateTime LastReceivedFrameTimeStampUtc { get; private set; }

        /// <summary>
        /// Start code used to split frame data into NAL units.
        /// </summary>
        public readonly byte[] FramePartNalUnitMarker = {0, 0, 0X01};
        /// <summary>
        /// Start code used to split codec init data into parameter-set units.
        /// </summary>
        public readonly byte[] InitInfoNalUnitMarker = {0, 0, 0, 0X01};

        /// <summary>
        /// Non-null only between a start and the next stop; StopReceivingFrames uses it to tell
        /// whether a run is active.
        /// </summary>
        private CancellationTokenSource _frameReceivingCancellationTokenSource;
        private Task _rawFramesReceivingTask;

        private readonly ActiveCamera _activeCamera;
        private readonly ILogger _logger;

        public HevcStreamSource(ActiveCamera activeCamera, ILogger logger)
        {
            _logger = logger;
            _activeCamera = activeCamera;
        }

        public void StartReceivingFrames(ChannelConnectionParams connectionParams)
        {
            // Stops any earlier run first, so only one loop and one ArchiveEnded subscription stay
            // active.
            StopReceivingFrames();
            _frameReceivingCancellationTokenSource = new CancellationTokenSource();
            // Subscribes before the camera builds its receiver, so an archive end from the new
            // receiver reaches OnArchiveEnded.
            _activeCamera.ArchiveEnded += OnArchiveEnded;
            _activeCamera.StartReceivingFrames(connectionParams);
            // The token is copied to a local so the loop keeps watching this run's token after the
            // field is replaced or set to null.
            CancellationToken frameReceivingCancellationToken = _frameReceivingCancellationTokenSource.Token;
            _rawFramesReceivingTask = new Task(() => ReceiveFramesInLoop(frameReceivingCancellationToken),
                frameReceivingCancellationToken,
                TaskCreationOptions.LongRunning);
            _rawFramesReceivingTask.Start();
        }

        public void StopReceivingFrames()
        {
            // A second stop, or a stop with no run active, does nothing, so the camera is not
            // stopped twice.
            if (_frameReceivingCancellationTokenSource == null)
                return;
            // Cancellation only signals the loop and does not wait for it, so a frame already
            // being processed can still raise FrameReceived after this returns.
            _frameReceivingCancellationTokenSource?.Cancel();
            _frameReceivingCancellationTokenSource = null;
            _activeCamera.ArchiveEnded -= OnArchiveEnded;
            _activeCamera.StopReceivingFrames();
        }

        private static HevcFrameType GetHevcFrameType(RawFrame frame)
        {
            // Content types are compared ignoring case; any other value yields Unknown, and
            // ProcessFrame then drops the frame.
            if (frame.ContentType.EqualsInvariantCultureIgnoreCase("video, hevc, i-frame"))
                return HevcFrameType.IFrame;
            if (frame.ContentType.EqualsInvariantCultureIgnoreCase("video, hevc, p-frame"))
                return HevcFrameType.PFrame;
            return HevcFrameType.Unknown;
        }

        private void ReceiveFramesInLoop(CancellationToken frameReceivingCancellationToken)
        {
            // Only cancellation ends the loop; any exception from pulling or processing a frame is
            // logged and the next pull follows.
            while (!frameReceivingCancellationToken.IsCancellationRequested)
            {
                try
                {
                    RawFrame rawFrame = _activeCamera.GetRawFrame();
                    if (rawFrame != null)
                        ProcessFrame(rawFrame);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "4810425E-DBFB-4BDF-9D73-74B229429A14",
                        $"The error occured while Hevc raw frames receiving");
                }
            }
        }

        private void ProcessFrame(RawFrame rawFrame)
        {
            HevcFrameType hevcFrameType = GetHevcFrameType(rawFrame);
            if (hevcFrameType == HevcFrameType.Unknown)
                return;

            // Only I-frames carry parsed codec init info; P-frames get null.
            HevcCodecInitInfo codecInfo = null;
            if (hevcFrameType == HevcFrameType.IFrame)
                codecInfo = GetCodecInitInfo(rawFrame.CodecInitData);

            HevcFrameWrapper frameWrapper = new HevcFrameWrapper(GetFramePartsNalUnits(rawFrame.Data), hevcFrameType,
                codecInfo, rawFrame.TimeStamp, rawFrame.ReceivedTime);
            // Updated before the event is raised, so handlers and OnArchiveEnded see this frame's
            // timestamp.
            LastReceivedFrameTimeStampUtc = frameWrapper.TimeStampUtc;
            FrameReceived?.Invoke(frameWrapper);
        }

        /// <summary>
        /// Takes the six type bits that follow the forbidden bit in the first header byte; for
        /// example, 0x42 shifted right once is 0x21, which gives type 33.
        /// </summary>
        private static HevcNalUnitType GetNalUnitType(byte[] buffer, int nalUnitHeaderStartIndex)
        {
            // [0] = F (1bit) = 0 always + Type (6bit) + [1] - LayerId (6bit) + TemporalId (3bit)
            return (HevcNalUnitType) ((buffer[nalUnitHeaderStartIndex] >> 1) & 0b0011_1111);
        }

        /// <summary>
        /// Walks the start codes found in the frame chunk; each unit's header begins right after
        /// its three-byte marker, and units in the Vps to Pps range are skipped. Empty data gives
        /// an empty list.
        /// </summary>
        private List<HevcNalUnit> GetFramePartsNalUnits(ByteDataChunk frameBytesChunk)
        {
            NalUnitsFinder nalUnitsFinder = new NalUnitsFinder(frameBytesChunk, FramePartNalUnitMarker);
            List<HevcNalUnit> nalUnits = new List<HevcNalUnit>();
            ByteDataChunk rawNalUnit = nalUnitsFinder.FindNextNalUnitOrNull();
            while (rawNalUnit != null)
            {
                int nalUnitDataStartIndex = rawNalUnit.BeginOffset + FramePartNalUnitMarker.Length;
                HevcNalUnitType hevcNalUnitType = GetNalUnitType(rawNalUnit.Buffer, nalUnitDataStartIndex);
                if (hevcNalUnitType < HevcNalUnitType.Vps || hevcNalUnitType > HevcNalUnitType.Pps)
                {
                    HevcNalUnit frameNalUnit = new HevcNalUnit(hevcNalUnitType, rawNalUnit, nalUnitDataStartIndex);
                    nalUnits.Add(frameNalUnit);
                }

                rawNalUnit = nalUnitsFinder.FindNextNalUnitOrNull();
            }

            return nalUnits;
        }

        /// <summary>
        /// A later unit of the same type overwrites an earlier one, and a type that never appears
        /// stays null, which makes HevcCodecInitInfo.Equals throw.
        /// </summary>
        private HevcCodecInitInfo GetCodecInitInfo(ByteDataChunk initInfoBytesChunk)
        {
            HevcCodecInitInfo hevcCodecInitInfo = new HevcCodecInitInfo();
            NalUnitsFinder nalUnitsFinder = new NalUnitsFinder(initInfoBytesChunk, InitInfoNalUnitMarker);
            ByteDataChunk rawNalUnit = nalUnitsFinder.FindNextNalUnitOrNull();
            while (rawNalUnit != null)
            {
                int nalUnitDataStartIndex = rawNalUnit.BeginOffset + InitInfoNalUnitMarker.Length;
                HevcNalUnitType hevcNalUnitType = GetNalUnitType(rawNalUnit.Buffer, nalUnitDataStartIndex);
                if (hevcNalUnitType == HevcNalUnitType.Vps)
                    hevcCodecInitInfo.Vps = new HevcNalUnit(hevcNalUnitType, rawNalUnit, nalUnitDataStartIndex);
                if (hevcNalUnitType == HevcNalUnitType.Sps)
                    hevcCodecInitInfo.Sps = new HevcNalUnit(hevcNalUnitType, rawNalUnit, nalUnitDataStartIndex);
                if (hevcNalUnitType == HevcNalUnitType.Pps)
                    hevcCodecInitInfo.Pps = new HevcNalUnit(hevcNalUnitType, rawNalUnit, nalUnitDataStartIndex);
                rawNalUnit = nalUnitsFinder.FindNextNalUnitOrNull();
            }

            return hevcCodecInitInfo;
        }

        /// <summary>
        /// Ignores the timestamp passed in and reports the timestamp of the last frame this class
        /// processed.
        /// </summary>
        private void OnArchiveEnded(DateTime lastReceivedContentTimeStamp)
        {
            StopReceivingFrames();
            LastFrameMarkReceived?.Invoke(LastReceivedFrameTimeStampUtc);
        }
    }
}

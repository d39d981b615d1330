/*
 * Immutable holder for one HEVC frame: its frame-part NAL units, frame type, codec init info,
 * content timestamp and receive time. HevcStreamSource sets the codec init info only for I-frames
 * and passes null for P-frames.
 */
using System;
using System.Collections.Generic;

namespace Core.Helpers.Video.Hevc
{
    public class HevcFrameWrapper : IFrameWrapper
    {
        public HevcFrameWrapper(List<HevcNalUnit> frameParts, HevcFrameType frameType, HevcCodecInitInfo codecInitInfo,
            DateTime timeStampUtcUtc, DateTime receiveTimeUtc)
        {
            FramePartsNalUnits = frameParts;
            Type = frameType;
            CodecInitInfo = codecInitInfo;
            TimeStampUtc = timeStampUtcUtc;
            ReceiveTimeUtc = receiveTimeUtc;
        }

        public List<HevcNalUnit> FramePartsNalUnits { get; }

        public HevcFrameType Type { get; }
        public HevcCodecInitInfo CodecInitInfo { get; }
        public DateTime TimeStampUtc { get; }
        public DateTime ReceiveTimeUtc { get; }
        /// <summary>
        /// Only I-frames count as independent; PFrame and Unknown do not.
        /// </summary>
        public bool IsIndependentFrame => Type == HevcFrameType.IFrame;
    }
}

/*
 * One NAL unit found in a byte buffer: its type, the chunk that starts at its start-code marker,
 * and where its header begins.
 */
using Common.Util;

namespace Core.Helpers.Video.Hevc
{
    public class HevcNalUnit
    {
        public const int NalUnitMarkerSize = 3;

        private readonly int _nalUnitHeaderStartIndex;

        public HevcNalUnit(HevcNalUnitType type, ByteDataChunk data, int nalUnitHeaderStartIndex)
        {
            Type = type;
            Data = data;
            _nalUnitHeaderStartIndex = nalUnitHeaderStartIndex;
        }

        /// <summary>
        /// True for every type outside the Vps to Pps range of the enum, inclusive, the same filter
        /// HevcStreamSource uses.
        /// </summary>
        public bool IsFramePart => Type < HevcNalUnitType.Vps || Type > HevcNalUnitType.Pps;
        public HevcNalUnitType Type { get; }
        public ByteDataChunk Data { get; }

        /// <summary>
        /// Cuts the marker off the front; for BeginOffset 100, Length 50 and a header at 103, the
        /// result starts at 103 and is 47 bytes long.
        /// </summary>
        public ByteDataChunk GetNalUnitPayloadWithoutMarker()
        {
            int length = Data.Length - (_nalUnitHeaderStartIndex - Data.BeginOffset);
            return new ByteDataChunk(Data.Buffer, _nalUnitHeaderStartIndex, length);
        }
    }
}

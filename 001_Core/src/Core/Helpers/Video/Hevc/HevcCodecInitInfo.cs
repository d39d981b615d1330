/*
 * Groups the SPS, PPS and VPS units of one HEVC stream and compares two such groups by their
 * bytes. Equals reads Data on all three units of both sides, so all three must be set.
 */
using System;
using Common.Util;

namespace Core.Helpers.Video.Hevc
{
    public class HevcCodecInitInfo : IEquatable<HevcCodecInitInfo>
    {
        public HevcNalUnit Sps { get; set; }
        public HevcNalUnit Pps { get; set; }
        public HevcNalUnit Vps { get; set; }

        public bool Equals(HevcCodecInitInfo otherCodecInitInfo)
        {
            // A null argument is unequal; a null unit on either side throws instead.
            if (otherCodecInitInfo == null)
                return false;
            
            return
                ByteDataChunk.IsByteDataChankEqals(Sps.Data, otherCodecInitInfo.Sps.Data) &&
                ByteDataChunk.IsByteDataChankEqals(Pps.Data, otherCodecInitInfo.Pps.Data) &&
                ByteDataChunk.IsByteDataChankEqals(Vps.Data, otherCodecInitInfo.Vps.Data);
        }
    }
}

/*
 * Reads the picture width and height in luma samples from an SPS byte chunk by running SpsParser
 * over the chunk's bounds.
 */
using Core.Helpers.Video.Hevc.NalUnitParsing;
using System.Drawing;
using Common.Util;

namespace Core.Helpers.Video.Hevc
{
    public static class HevcFrameResolutionParser
    {
        public static Size ParseFrameResolutionFromSps(ByteDataChunk spsData)
        {
            Sps sps = SpsParser.Parse(spsData.Buffer, spsData.BeginOffset, spsData.Length);
            return new Size(sps.PicWidthInLumaSamples, sps.PicHeigthInLumaSamples);
        }
    }
}

/*
 * Classifies H264 NAL unit types and reads the picture size from an SPS.
 */
using Common.Util;
using Core.Helpers.Helpers;

namespace Core.Helpers.Util
{
    public class H264Helper
    {
        public static bool IsInitInfo(NalUnitType nalUnitType)
        {
            return nalUnitType == NalUnitType.Sps || nalUnitType == NalUnitType.Pps;
        }

        /// <summary>
        /// Anything other than SPS, PPS and Text counts as video, including Unknow.
        /// </summary>
        public static bool IsVideoData(NalUnitType nalUnitType)
        {
            return nalUnitType != NalUnitType.Sps && nalUnitType != NalUnitType.Pps && nalUnitType != NalUnitType.Text;
        }

        /// <summary>
        /// Parsing is delegated to H264SpsHelper, and the size is taken from the parsed width and
        /// height.
        /// </summary>
        public static Size GetSizeFromSps(byte[] sps)
        {
            var structure = H264SpsHelper.Read(sps);
            return new Size(structure.Width, structure.Height);
        }

        // + NAL UNIT TYPES http://www.cardinalpeak.com/blog/the-h-264-sequence-parameter-set/
        // + ТИПЫ 0-23: https://habr.com/ru/post/331472/
        // + https://stackoverflow.com/questions/38094302/how-to-understand-header-of-h264

        public static NalUnitType GetNalUnitType(byte byteСontainingTypeOfNalUnit)
        {
            // remove 3 heigher bits
            switch (byteСontainingTypeOfNalUnit & 0x1f)
            {
                // Only the low five bits carry the type, so a header byte of 0x65 gives 5 and 0x67
                // gives 7. Types 1 and 5 both map to Frame, so slice and IDR units are not told
                // apart.
                case 1:
                case 5:
                    return NalUnitType.Frame;
                case 6:
                    return NalUnitType.Text;
                case 7:
                    return NalUnitType.Sps;
                case 8:
                    return NalUnitType.Pps;
                default:
                    return NalUnitType.Unknow;
            }
        }
    }
}

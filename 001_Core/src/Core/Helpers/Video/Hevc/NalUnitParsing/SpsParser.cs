/*
 * Reads an HEVC SPS bit by bit, in syntax order, up to the luma coding block sizes, and throws on
 * out-of-range values. The coded fields stored with an offset are the bit depths, the log2 picture
 * order count and the log2 minimum coding block size. The values in between are read only to move
 * the reader forward. The picture size in CTBs is then derived from the picture size and the CTB
 * size.
 */
namespace Core.Helpers.Video.Hevc.NalUnitParsing
{
    internal static class SpsParser
    {
        public static Sps Parse(byte[] spsBytes, int offset, int count)
        {
            // Bit reading begins two bytes after offset.
            BitStreamReader bitStreamReader = new BitStreamReader(spsBytes, offset + 2, count)
            {
                BitPosition = 0
            };

            Sps sps = new Sps(spsBytes, offset, count);

            sps.VpsId = bitStreamReader.ReadUn(4);

            if (sps.VpsId > Sps.MaxLog2PictureOrder)
                throw new System.Exception($"sps_video_parameter_set_id out of range {sps.VpsId}");

            // Three coded bits plus one give 1 to 8; 8 is rejected.
            sps.SpsMaxSubLayers = bitStreamReader.ReadUn(3) + 1;
            if (sps.SpsMaxSubLayers > Sps.MaxSubLayers)
            {
                throw new System.Exception($"sps_max_sub_laylers out of range {sps.SpsMaxSubLayers}");
            }

            sps.TemporalIdNestingFlag = bitStreamReader.ReadU1() != 0;
            ProfileTierLevelParser profileTierLevelParser = new ProfileTierLevelParser(bitStreamReader);
            sps.ProfileTierLevel = profileTierLevelParser.Parse(sps.SpsMaxSubLayers);

            sps.SpsId = bitStreamReader.ReadUe();
            if (sps.SpsId > Sps.MaxSpsCount)
            {
                throw new System.Exception($"sps_seq_parameter_set_id id out of range {sps.SpsId}");
            }

            sps.ChromaFormatIdc = bitStreamReader.ReadUe();
            // The separate colour plane flag is present only for chroma format 3, and when set the
            // chroma format is treated as 0.
            if (sps.ChromaFormatIdc == 3)
                sps.SeparateColourPlaneFlag = bitStreamReader.ReadU1() != 0;

            if (sps.SeparateColourPlaneFlag)
                sps.ChromaFormatIdc = 0;

            sps.PicWidthInLumaSamples = bitStreamReader.ReadUe();
            sps.PicHeigthInLumaSamples = bitStreamReader.ReadUe();
            sps.ConformanceWindowFlag = bitStreamReader.ReadU1() != 0;
            if (sps.ConformanceWindowFlag)
            {
                sps.ConfWinLeftOffset = bitStreamReader.ReadUe();
                sps.ConfWinRightOffset = bitStreamReader.ReadUe();
                sps.ConfWinTopOffset = bitStreamReader.ReadUe();
                sps.ConfWinBottomOffset = bitStreamReader.ReadUe();
            }

            // Bit depths are coded minus 8 and the log2 order count minus 4; the error message
            // subtracts 4 to report the coded value.
            sps.BitDepthLuma = bitStreamReader.ReadUe() + 8;
            sps.BitDepthChroma = bitStreamReader.ReadUe() + 8;
            sps.Log2MaxPicOrderCntLsb = bitStreamReader.ReadUe() + 4;
            if (sps.Log2MaxPicOrderCntLsb > Sps.MaxLog2PictureOrder)
                throw new System.Exception($"log2_max_pic_order_cnt_lsb_minus4 out range {sps.Log2MaxPicOrderCntLsb - 4}");

            sps.SubLayersOrderingInfoPresentFlag = bitStreamReader.ReadU1() != 0;

            // Skips three ue values per sub-layer; when the flag is clear only the last index is
            // read, so for 3 sub-layers only i = 2 runs.
            for (int i = (sps.SubLayersOrderingInfoPresentFlag ? 0 : sps.SpsMaxSubLayers - 1);
                i < sps.SpsMaxSubLayers;
                i++)
            {
                bitStreamReader.ReadUe();
                bitStreamReader.ReadUe();
                bitStreamReader.ReadUe();
            }

            // The CTB size is 2 to the power of the minimum plus the difference and must be 16 to
            // 64 samples.
            sps.Log2MinLumaCodingBlockSize = bitStreamReader.ReadUe() + 3;
            sps.Log2DiffMaxMinLumaCodingBlockSize = bitStreamReader.ReadUe();
            int log2CtbSize = sps.Log2MinLumaCodingBlockSize + sps.Log2DiffMaxMinLumaCodingBlockSize;
            if (log2CtbSize > Sps.MaxLog2CtbSize || log2CtbSize < 4)
                throw new System.Exception($"CTB size out of range 2^{log2CtbSize}");

            // Rounds up to whole CTBs; 1920 by 1080 with log2 6 gives (1920+63)>>6 = 30 and
            // (1080+63)>>6 = 17, so 510 CTBs.
            int ctbWidth = (sps.PicWidthInLumaSamples + (1 << log2CtbSize) - 1) >> log2CtbSize;
            int ctbHeight = (sps.PicHeigthInLumaSamples + (1 << log2CtbSize) - 1) >> log2CtbSize;
            sps.PicSizeInCtbsY = ctbHeight * ctbWidth;

            return sps;
        }
    }
}

/*
 * Holds the fields SpsParser reads from an HEVC sequence parameter set, plus the picture size in
 * coding tree blocks that it computes. The constants are the range limits SpsParser checks
 * against.
 */
namespace Core.Helpers.Video.Hevc.NalUnitParsing
{
    internal class Sps
    {
        public const int MaxSpsCount = 32;
        public const int MaxLog2PictureOrder = 16;
        public const int MaxLog2CtbSize = 6;
        public const int MaxSubLayers = 7;

        /// <summary>
        /// Stores nothing from its arguments; SpsParser sets every property after construction.
        /// </summary>
        public Sps(byte[] spsBytes, int offset, int count)
        {
        }

        public int VpsId { get; set; }

        public int SpsMaxSubLayers { get; set; }

        public bool TemporalIdNestingFlag { get; set; }

        public ProfileTierLevel ProfileTierLevel { get; set; }

        public int SpsId { get; set; }

        public int ChromaFormatIdc { get; set; }

        public bool SeparateColourPlaneFlag { get; set; }

        public int PicWidthInLumaSamples { get; set; }

        public int PicHeigthInLumaSamples { get; set; }

        public bool ConformanceWindowFlag { get; set; }

        public int ConfWinLeftOffset { get; set; }

        public int ConfWinRightOffset { get; set; }

        public int ConfWinTopOffset { get; set; }

        public int ConfWinBottomOffset { get; set; }

        public int BitDepthLuma { get; set; }

        public int BitDepthChroma { get; set; }

        public int Log2MaxPicOrderCntLsb { get; set; }

        public bool SubLayersOrderingInfoPresentFlag { get; set; }


        public int Log2MinLumaCodingBlockSize { get; set; }

        public int Log2DiffMaxMinLumaCodingBlockSize { get; set; }

        /// <summary>
        /// Number of coding tree blocks per picture, width in CTBs times height in CTBs.
        /// </summary>
        public long PicSizeInCtbsY { get; set; }
    }
}

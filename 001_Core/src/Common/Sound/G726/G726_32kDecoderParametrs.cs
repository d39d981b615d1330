/*
 * Settings for 4-bit codewords: codes are masked with 0x0F, bit 8 is the sign, and in each
 * sixteen-entry table entry i equals entry 15 − i.
 */
namespace Common.Sound.G726
{
    public class G726_32kDecoderParametrs : G726DecoderParametrs
    {
        public override short[] Dqlntab { get { return new short[] { -2048, 4, 135, 213, 273, 323, 373, 425, 425, 373, 323, 273, 213, 135, 4, -2048 }; } }
        public override short[] Witab   { get { return new short[] { -12, 18, 41, 64, 112, 198, 355, 1122, 1122, 355, 198, 112, 64, 41, 18, -12 }; } }
        public override short[] Fitab   { get { return new short[] { 0, 0, 0, 512, 512, 512, 1536, 3584, 3584, 1536, 512, 512, 512, 0, 0, 0 }; } }
        public override int ProperBitsMask { get { return 0x0F; } }
        public override int CodeSize { get { return 4; } }
        public override int SignMask { get { return 8; } }
        /// <summary>
        /// Witab entries are shifted left by 5 before use, so code 7's 1122 reaches Update as
        /// 35904.
        /// </summary>
        public override int ScaleFactorOffset { get { return 5; } }
    }
}

/*
 * Settings for 5-bit codewords: codes are masked with 0x1F, bit 0x10 is the sign, and in each
 * 32-entry table entry i equals entry 31 − i.
 */
namespace Common.Sound.G726
{
    public class G726_40kDecoderParametrs : G726DecoderParametrs
    {
        /// <summary>
        /// As in the other parameter sets, each getter builds a new array on every read, so changes
        /// to a returned array are not seen by later reads.
        /// </summary>
        public override short[] Dqlntab { get { return new short[] { -2048, -66, 28, 104, 169, 224, 274, 318,
                                         358, 395, 429, 459, 488, 514, 539, 566,
                                         566, 539, 514, 488, 459, 429, 395, 358,
                                         318, 274, 224, 169, 104, 28, -66, -2048 }; } }
        public override short[] Witab   { get { return new short[] { 448, 448, 768, 1248, 1280, 1312, 1856, 3200,
                                         4512, 5728, 7008, 8960, 11456, 14080, 16928, 22272,
                                         22272, 16928, 14080, 11456, 8960, 7008, 5728, 4512,
                                         3200, 1856, 1312, 1280, 1248, 768, 448, 448 }; } }
        public override short[] Fitab   { get { return new short[] { 0, 0, 0, 0, 0, 512, 512, 512,
                                         512, 512, 1024, 1536, 2048, 2560, 3072, 3072,
                                         3072, 3072, 2560, 2048, 1536, 1024, 512, 512,
                                         512, 512, 512, 0, 0, 0, 0, 0 }; } }
        /// <summary>
        /// A CodeSize of 5 makes Update decay the zero-filter coefficients by b &gt;&gt; 9 instead
        /// of b &gt;&gt; 8.
        /// </summary>
        public override int CodeSize { get { return 5; } }
        public override int ProperBitsMask { get { return 0x1F; } }
        public override int SignMask { get { return 0x10; } }
        public override int ScaleFactorOffset { get { return 0; } }

    }
}

/*
 * Settings for 3-bit codewords, as unpacked by the 24000 cases: codes are masked with 0x07, bit
 * 0x04 is the sign, and in each eight-entry table entry i equals entry 7 − i.
 */
namespace Common.Sound.G726
{
    public class G726_24kDecoderParametrs : G726DecoderParametrs
    {
        public override short[] Dqlntab { get { return new short[] { -2048, 135, 273, 373, 373, 273, 135, -2048}; } }
        public override short[] Witab   { get { return new short[] { -128, 960, 4384, 18624, 18624, 4384, 960, -128 }; } }
        public override short[] Fitab   { get { return new short[] { 0, 512, 1024, 3584, 3584, 1024, 512, 0 }; } }
        public override int CodeSize { get { return 3; } }
        public override int SignMask { get { return 0x04; } }
        public override int ProperBitsMask { get { return 0x07; } }
        public override int ScaleFactorOffset { get { return 0; } }
    }
}

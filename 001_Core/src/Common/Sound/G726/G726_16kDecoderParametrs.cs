/*
 * Settings for 2-bit codewords: codes are masked with 0x03, bit 0x02 is the sign, and in each
 * four-entry table entry i equals entry 3 − i.
 */
namespace Common.Sound.G726
{
    public class G726_16kDecoderParametrs : G726DecoderParametrs
    {
        public override short[] Dqlntab { get { return new short[] { 116, 365, 365, 116 }; } }
        public override short[] Witab   { get { return new short[] { -704, 14048, 14048, -704 }; } }
        public override short[] Fitab   { get { return new short[] { 0,     3584,   3584,    0    }; } }
        public override int ProperBitsMask { get { return 0x03; } }
        public override int CodeSize { get { return 2; } }
        public override int SignMask { get { return 0x02; } }
        public override int ScaleFactorOffset { get { return 0; } }
    }
}

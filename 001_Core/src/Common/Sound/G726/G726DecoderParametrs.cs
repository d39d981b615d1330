/*
 * Abstract per-bitrate settings read by G726SampleDecoder: three lookup tables indexed by the
 * masked codeword, plus the mask, codeword width, sign bit and Witab shift.
 */
namespace Common.Sound.G726
{
    public abstract class G726DecoderParametrs
    {
        public abstract short[] Dqlntab { get; }
        public abstract short[] Witab { get; }
        public abstract short[] Fitab { get; }
        public abstract int ProperBitsMask { get; }
        public abstract int CodeSize { get; }
        public abstract int SignMask { get; }
        public abstract int ScaleFactorOffset { get; }
    }
}

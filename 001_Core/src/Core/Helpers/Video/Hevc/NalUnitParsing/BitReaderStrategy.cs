/*
 * Abstract hook for adjusting a byte offset around emulation-prevention bytes.
 */
namespace Core.Helpers.Video.Hevc.NalUnitParsing
{
    internal abstract class BitReaderStrategy
    {
        public abstract int SkipEmulationPreventionByte(BitStreamReader bitStreamReader, int byteOffsetFromStart);
    }
}

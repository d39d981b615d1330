/*
 * Called by BitStreamReader.ReadU1 before every bit is read. When the reader sits on a byte
 * boundary, the byte there is 0x03 and the two bytes before it in the buffer are zero, it treats
 * that byte as an emulation-prevention byte and skips it. To skip, it moves BitPosition to the
 * next byte and returns the next byte offset.
 */
using System;

namespace Core.Helpers.Video.Hevc.NalUnitParsing
{
    internal static class VideoBitReaderStrategy
    {
        private const int PreEmulationPreventionZeroBytesLength = 2;
        private const byte EmulationPreventionByte = 0x03;

        public static int SkipEmulationPreventionByte(BitStreamReader bitStreamReader, int byteOffsetFromStart)
        {
            // The two preceding bytes are read from the whole buffer, so bytes before the reader's
            // Offset count too.
            int totalOffset = bitStreamReader.Offset + byteOffsetFromStart;
            byte currentByte = bitStreamReader.Bytes[totalOffset];
            int preEmulationBytesOffset = totalOffset - PreEmulationPreventionZeroBytesLength;
            bool preEmulationPreventionByte = IsZeroBytes(bitStreamReader.Bytes,
                preEmulationBytesOffset,
                PreEmulationPreventionZeroBytesLength);
            // Requiring byte alignment means the skip happens once, at the byte's first bit, and
            // not again for its other bits.
            bool shouldSkipByte = bitStreamReader.ByteAligned() &&
                                  currentByte == EmulationPreventionByte &&
                                  preEmulationPreventionByte;
            if (!shouldSkipByte)
                return byteOffsetFromStart;

            // From an aligned position this adds 8 to BitPosition, so later offsets taken from
            // BitPosition stay past the skipped byte.
            bitStreamReader.MoveToNextByte();
            return byteOffsetFromStart + 1;
        }

        private static bool IsZeroBytes(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            // Throws when the range runs past the end of the buffer.
            if (count <= 0 || (count + offset) > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            for (int i = offset; i < offset + count; i++)
            {
                if (buffer[i] != 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}

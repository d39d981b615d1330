/*
 * Finds a byte pattern in a window of a buffer and cuts the data at each match. The default
 * pattern is the four-byte H.264 start code 00 00 00 01. FindArray does a plain linear scan.
 * SplitDataOnNalUnits with a splitter copies each piece into a new array. SplitData and the chunk
 * overload instead pass each piece to a callback as buffer, offset and length. Each piece starts
 * with the pattern and runs to the next match or the window's end. Bytes before the first match
 * belong to no piece.
 */
using System;
using System.Collections.Generic;

namespace Common.Util
{
    public static class DataHelper
    {
        #region private static fields

        private static readonly byte[] _pattern = new byte[] { 0x00, 0x00, 0x00, 0x01 };
        #endregion

        #region private static methods

        private static int FindArray(byte[] arraySource, byte[] arrayPattern, int startIndex, int count)
        {
            if (arraySource == null)
            {
                throw new System.ArgumentNullException("arraySource");
            }

            if (arrayPattern == null)
            {
                throw new System.ArgumentNullException("arrayPattern");
            }

            if (count < 0)
            {
                throw new System.ArgumentOutOfRangeException("count");
            }

            if (startIndex < 0 || startIndex > arraySource.Length)
            {
                throw new System.ArgumentOutOfRangeException("startIndex");
            }

            // A window shorter than the pattern cannot hold a match, so the scan is skipped.
            if (count < arrayPattern.Length)
            {
                return -1;
            }

            // This is the last start index where the whole pattern still fits. Example: start 0,
            // count 10, pattern 4 tries indexes 0 to 6.
            int stopBound = count + startIndex - arrayPattern.Length;
            for (int i = startIndex; i <= stopBound; ++i)
            {
                if (PatternExists(arraySource, i, arrayPattern))
                {
                    return i;
                }
            }

            return -1;
        }

        private static bool PatternExists(byte[] arraySource, int arrayOffset, byte[] arrayPattern)
        {
            for (int i = 0; i < arrayPattern.Length; ++i)
            {
                if (arraySource[arrayOffset + i] != arrayPattern[i])
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region public static methods

        public static List<byte[]> SplitDataOnNalUnits(byte[] bytesToSplit, int offset, int count, byte[] splitterBytes)
        {
            List<byte[]> result = new List<byte[]>();
            // Null or empty input gives an empty list, not an exception.
            if (bytesToSplit == null || splitterBytes == null || count < 1 || splitterBytes.Length < 1)
            {
                return result;
            }

            int nextNALBeginIndex = FindArray(bytesToSplit, splitterBytes, offset, count);
            int limit = offset + count;
            while (nextNALBeginIndex >= 0)
            {
                if (nextNALBeginIndex + splitterBytes.Length > limit)
                {
                    break;
                }

                // The search resumes right after the current pattern, so the same match is not
                // found again.
                int nextNALEndIndex = FindArray(bytesToSplit, splitterBytes, nextNALBeginIndex + splitterBytes.Length,
                    limit - nextNALBeginIndex - splitterBytes.Length);

                // With a later match, the piece ends just before it; otherwise it runs to the
                // limit. Example: matches at 0 and 6, limit 10 give pieces of 6 and 4 bytes.
                byte[] newArr = new byte[nextNALEndIndex > 0 ? nextNALEndIndex - nextNALBeginIndex : limit - nextNALBeginIndex];
                Buffer.BlockCopy(bytesToSplit, nextNALBeginIndex, newArr, 0, newArr.Length);
                result.Add(newArr);
                nextNALBeginIndex = nextNALEndIndex;
            }
            return result;
        }

        public static void SplitData(Action<byte[], int, int> patternFoundDelegate, byte[] buffer, byte[] pattern, int offset = 0, int count = 0)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (pattern == null)
            {
                throw new ArgumentNullException("pattern");
            }

            // The offset must lie inside the buffer, so an empty buffer always throws.
            if (offset < 0 || offset >= buffer.Length)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            // A count of 0 means "to the end of the buffer".
            if (count == 0)
            {
                count = buffer.Length - offset;
            }

            if (count < 0 || count + offset > buffer.Length)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            int index = FindArray(buffer, pattern, offset, count);
            while (index != -1)
            {
                // The next search starts past the current pattern and ends at offset + count.
                int nextIndex = FindArray(buffer, pattern, index + pattern.Length, offset + count - index - pattern.Length);
                if (nextIndex > 0)
                {
                    patternFoundDelegate(buffer, index, nextIndex - index);
                }
                else
                {
                    patternFoundDelegate(buffer, index, offset + count - index);
                }

                index = nextIndex;
            }
        }

        public static void SplitDataOnNalUnits(Action<byte[], int, int> patternFoundDelegate, ByteDataChunk data)
        {
            // Splits the chunk's own range at the four-byte start code.
            SplitData(patternFoundDelegate, data.Buffer, _pattern, data.BeginOffset, data.Length);
        }

        /// <summary>
        /// Extension method. Builds a new array holding left's range followed by right's range;
        /// neither input changes.
        /// </summary>
        public static ByteDataChunk ConcatByteDataChunks(this ByteDataChunk left, ByteDataChunk right)
        {
            ByteDataChunk resultDataChunk = new ByteDataChunk(new byte[left.Length + right.Length]);
            Buffer.BlockCopy(left.Buffer, left.BeginOffset, resultDataChunk.Buffer, resultDataChunk.BeginOffset, left.Length);
            // The new chunk starts at 0, so right's bytes begin at left.Length.
            Buffer.BlockCopy(right.Buffer, right.BeginOffset, resultDataChunk.Buffer, left.Length, right.Length);
            return resultDataChunk;
        }
        #endregion
    }
}

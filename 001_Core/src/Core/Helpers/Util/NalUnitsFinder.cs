/*
 * Walks a byte chunk and returns its NAL units one by one. Each unit runs from its start marker up
 * to the byte before the next marker, or to the end of the chunk. The search position is kept
 * between calls, so FindNextNalUnitOrNull is called repeatedly on one instance until it returns
 * null.
 */
using Common.Util;

namespace Core.Helpers.Util
{
    public class NalUnitsFinder
    {
        private readonly int _frameBufferLastIndex;

        private readonly byte[] _frameBytesBuffer;
        private readonly byte[] _nalUnitMarker;

        private int _currentSearchingStartIndex;
        private const int NalUnitNotFoundResult = -1;

        public NalUnitsFinder(ByteDataChunk frameByteDataChunk, byte[] nalUnitMarker)
        {
            _frameBytesBuffer = frameByteDataChunk.Buffer;
            _nalUnitMarker = nalUnitMarker;

            _currentSearchingStartIndex = frameByteDataChunk.BeginOffset;
            // The absolute index of the chunk's last byte in the shared buffer.
            _frameBufferLastIndex = _currentSearchingStartIndex + frameByteDataChunk.Length - 1;
        }

        public ByteDataChunk FindNextNalUnitOrNull()
        {
            int nalUnitBegin = FindNextNalUnitStartIndex();
            if (nalUnitBegin == NalUnitNotFoundResult) return null;

            _currentSearchingStartIndex = nalUnitBegin + _nalUnitMarker.Length;

            // The unit ends on the byte before the next marker, or on the last byte of the chunk.
            int nalUnitEnd = FindNextNalUnitStartIndex() - 1;
            if (nalUnitEnd < 0)
            {
                nalUnitEnd = _frameBufferLastIndex;
            }

            var nalUnitByteDataChunkLength = nalUnitEnd - nalUnitBegin + 1; // + 1, because end calculating starts from 0
            // The search resumes at the unit's last byte, where the scan for the next marker
            // begins. With markers at 0 and 8 in a 20-byte chunk, the first call returns bytes
            // 0..7, the second returns 8..19 and the third returns null.
            _currentSearchingStartIndex = nalUnitEnd;

            // Returned chunks share the source buffer and include the marker.
            return new ByteDataChunk(_frameBytesBuffer, nalUnitBegin, nalUnitByteDataChunkLength);
        }

        private int FindNextNalUnitStartIndex()
        {
            // Candidate starts stop before _frameBufferLastIndex minus the marker length, so
            // ContainsNalUnitMarker never reads past the chunk.
            for (int i = _currentSearchingStartIndex; i < _frameBufferLastIndex - _nalUnitMarker.Length; i++)
            {
                if (ContainsNalUnitMarker(i)) return i;
            }

            return NalUnitNotFoundResult;
        }

        private bool ContainsNalUnitMarker(int startIndex)
        {
            for (int j = 0; j < _nalUnitMarker.Length; j++)
            {
                if (_frameBytesBuffer[startIndex + j] != _nalUnitMarker[j])
                {
                    return false;
                }
            }

            return true;
        }
    }
}

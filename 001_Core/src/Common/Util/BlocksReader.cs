/*
 * Regroups bytes that arrive in pieces of any size into whole blocks of Granularity bytes.
 * Leftover bytes (the tail) wait in an inner buffer until a later call completes a block.
 * ProcessData returns one chunk covering all complete blocks in a reused buffer.
 * ProcessDataBlockByBlock returns one chunk per block, pointing into the caller's buffer where it
 * can. Both methods share the tail, so they can be mixed, and Reset drops it. Returned chunks may
 * point into buffers that later calls overwrite.
 */
using System;
using static System.Buffer;

namespace Common.Util
{
    public class BlocksReader
    {
        private int _iGranularity;
        private byte[] _innerBuff;
        private byte[] _finalBuff;
        private int _tailSize;
        /// <summary>
        /// Every ProcessData call returns this same object, so an earlier result changes on the
        /// next call.
        /// </summary>
        private readonly ByteDataChunk _resultDataChunk = new ByteDataChunk();

        public BlocksReader(int granularity)
        {
            _innerBuff = null;
            _tailSize = 0;
            // Setting through the property also allocates the inner buffer.
            Granularity = granularity;
        }

        public ByteDataChunk ProcessData(byte[] buffer)
        {
            return ProcessData(buffer, 0, buffer.Length);
        }

        public ByteDataChunk ProcessData(ByteDataChunk byteDataChunk)
        {
            return ProcessData(byteDataChunk.Buffer, byteDataChunk.BeginOffset, byteDataChunk.Length);
        }

        public ByteDataChunk ProcessData(byte[] buffer, int offset, int size)
        {
            // Example: granularity 4, tail 3, size 6 gives 9 / 4 = 2 blocks, 8 bytes out, and a
            // new tail of 1.
            int iBlocksCount = (_tailSize + size) / _iGranularity;

            if (iBlocksCount == 0)
            {
                // Fewer than one block in total: the input joins the tail and the result is null.
                // The inner buffer of Granularity bytes is large enough, since tail + size is
                // below it.
                BlockCopy(buffer, offset, _innerBuff, _tailSize, size);
                _tailSize += size;
                return null;
            }
            else
            {

                int finalBufSize = iBlocksCount * _iGranularity;

                // The output buffer only grows and is otherwise reused, so it may be longer than
                // the Length returned.
                if (_finalBuff == null || _finalBuff.Length < finalBufSize)
                {
                    _finalBuff = new byte[finalBufSize];
                }

                if (_tailSize != 0)
                {
                    BlockCopy(_innerBuff, 0, _finalBuff, 0, _tailSize);
                }

                // Fills the rest of the output after the held tail bytes.
                BlockCopy(buffer, offset, _finalBuff, _tailSize, (finalBufSize - _tailSize));
                int newTailSize = size - finalBufSize + _tailSize;
                if (newTailSize != 0)
                {
                    // Leftover input starts at offset + finalBufSize - old tail; in the example
                    // that is offset + 5, one byte.
                    BlockCopy(buffer, (offset + finalBufSize - _tailSize), _innerBuff, 0, newTailSize);
                }
                _tailSize = newTailSize;
                _resultDataChunk.Buffer = _finalBuff;
                _resultDataChunk.BeginOffset = 0;
                _resultDataChunk.Length = finalBufSize;
                return _resultDataChunk;
            }
        }

        public ByteDataChunk[] ProcessDataBlockByBlock(byte[] buffer)
        {
            return ProcessDataBlockByBlock(buffer, 0, buffer.Length);
        }

        public ByteDataChunk[] ProcessDataBlockByBlock(ByteDataChunk byteDatChunk)
        {
            return ProcessDataBlockByBlock(byteDatChunk.Buffer, byteDatChunk.BeginOffset, byteDatChunk.Length);
        }

        public ByteDataChunk[] ProcessDataBlockByBlock(byte[] buffer, int offset, int size)
        {
            int iBlocksCount = (_tailSize + size) / _iGranularity;

            if (iBlocksCount == 0)
            {
                BlockCopy(buffer, offset, _innerBuff, _tailSize, size);
                _tailSize += size;
                return null;
            }

            ByteDataChunk[] result = new ByteDataChunk[iBlocksCount];
            int endOffset = offset + size;
            for (int i = 0; i < iBlocksCount; ++i)
            {
                // Only the first block can use the tail, because it is cleared right after. Later
                // blocks point into the caller's buffer without copying.
                if (_tailSize != 0)
                {
                    if (_finalBuff == null || _finalBuff.Length < _iGranularity)
                    {
                        _finalBuff = new byte[_iGranularity];
                    }
                    BlockCopy(_innerBuff, 0, _finalBuff, 0, _tailSize);
                    // Only the rest of one block is taken from the input, even when _finalBuff
                    // is longer after ProcessData.
                    var procSize = (_iGranularity - _tailSize);
                    BlockCopy(buffer, offset, _finalBuff, _tailSize, procSize);
                    _tailSize = 0;
                    offset += procSize;
                    // This chunk points at the shared output buffer, which the next call may
                    // overwrite.
                    result[i] = new ByteDataChunk(_finalBuff, 0, _iGranularity);
                }
                else
                {
                    // This chunk stays valid only while the caller's buffer is unchanged.
                    result[i] = new ByteDataChunk(buffer, offset, _iGranularity);
                    offset += _iGranularity;
                }
            }
            // Example: granularity 4, tail 3, offset 0, size 6. Block one takes 3 tail bytes plus
            // 1 input byte (offset becomes 1). Block two takes bytes 1 to 4 (offset becomes 5).
            // The new tail is 6 - 5 = 1.
            var newTailSize = endOffset - offset;
            if (newTailSize != 0)
            {
                BlockCopy(buffer, offset, _innerBuff, 0, newTailSize);
            }
            _tailSize = newTailSize;

            return result;
        }

        public void Reset()
        {
            // Only the count is cleared; the held bytes stay until they are overwritten.
            _tailSize = 0;
        }

        #region properties

        public int Granularity
        {
            get => _iGranularity;
            set
            {
                // Setting the same value keeps both the buffer and the tail.
                if (_iGranularity == value)
                {
                    return;
                }

                _iGranularity = value;
                var innerBuff = new byte[_iGranularity];
                if (_innerBuff != null)
                {
                    // Copies at most the new block size of held bytes into the new buffer.
                    BlockCopy(_innerBuff, 0, innerBuff, 0, Math.Min(_iGranularity, _tailSize));
                }
                _innerBuff = innerBuff;
            }
        }
        #endregion
    }
}

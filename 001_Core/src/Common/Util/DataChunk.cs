/*
 * Describes a range inside an array by start offset and length. This lets parts of a larger buffer
 * be passed around without copying.
 */
namespace Common.Util
{
    public abstract class DataChunk<T>
    {
        #region properties

        public int BeginOffset { get; set; }
        public int Length { get; set; }
        public T[] Buffer { get; set; }
        #endregion

        protected DataChunk()
        {
        }

        protected DataChunk(T[] chunkBuffer)
        {
            Buffer = chunkBuffer;
            BeginOffset = 0;
            Length = chunkBuffer.Length;
        }

        protected DataChunk(T[] chunkBuffer, int beginOffset, int length)
        {
            Buffer = chunkBuffer;
            BeginOffset = beginOffset;
            Length = length;
        }

        #region indexers

        public T this[int innerOffset]
        {
            get
            {
                // The index is relative to BeginOffset; the getter rejects indexes at or beyond
                // Length.
                if (innerOffset >= Length)
                {
                    throw new System.IndexOutOfRangeException("innerOffset");
                }

                return Buffer[BeginOffset + innerOffset];
            }
            set { Buffer[BeginOffset + innerOffset] = value; }
        }
        #endregion
    }
}

/*
 * A template for codec strategies. Decode gives a new MemoryStream to the subclass's DecodeTo and
 * returns whatever bytes that stream holds afterwards.
 */
using System;
using System.IO;

namespace Common.Sound
{
    public abstract class BaseDecodingStrategy : IDisposable
    {
        protected abstract void DecodeTo(byte[] data, Stream outputStream);

        public byte[] Decode(byte[] data)
        {
            using (var stream = new MemoryStream())
            {
                DecodeTo(data, stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Does nothing by default; AudioPlayer.Stop calls it.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}

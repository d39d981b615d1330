/*
 * A pass-through strategy that copies input bytes unchanged into the output stream.
 */
using System.IO;

namespace Common.Sound.Strait
{
    public class StraightDecodingStrategy : BaseDecodingStrategy
    {
        protected override void DecodeTo(byte[] data, Stream outputStream)
        {
            outputStream.Write(data, 0 ,data.Length);
        }
    }
}

/*
 * Forwards every payload to the single ImaDecoder created from the frame description, so one
 * instance handles every call for the strategy's lifetime.
 */
using System.IO;
using Common.Util;

namespace Common.Sound.IMA
{
    public class ImaDecodingStrategy : BaseDecodingStrategy
    {
        private ImaDecoder _decoder;

        public ImaDecodingStrategy(AudioFrameInfo frameInfo)
        {
            _decoder = new ImaDecoder(frameInfo);
        }

        protected override void DecodeTo(byte[] data, Stream outputStream)
        {
            _decoder.Decode(data, outputStream);
        }
    }
}

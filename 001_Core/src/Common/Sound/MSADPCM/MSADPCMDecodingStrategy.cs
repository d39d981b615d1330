/*
 * Forwards each payload to an MSADPCMDecoder and ignores its result. When decoding fails nothing
 * is written, so Decode returns an empty array.
 */
using System.IO;
using Common.Util;

namespace Common.Sound.MSADPCM
{
    public class MSADPCMDecodingStrategy : BaseDecodingStrategy
    {
        private readonly MSADPCMDecoder _decoder;

        public MSADPCMDecodingStrategy(AudioFrameInfo frameInfo)
        {
            _decoder = new MSADPCMDecoder(frameInfo);
        }

        protected override void DecodeTo(byte[] data, Stream outputStream)
        {
            _decoder.Decode(data, outputStream);
        }
    }
}

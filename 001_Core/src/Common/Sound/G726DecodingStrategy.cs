/*
 * Decodes G.726 to 16-bit PCM through G726Decoder, then re-encodes that PCM as mu-law and replaces
 * the stream's contents. The bytes this strategy returns are therefore mu-law, not PCM.
 */
using System.IO;
using Common.Sound.G726;
using Common.Util;

namespace Common.Sound
{
    public class G726DecodingStrategy : BaseDecodingStrategy
    {
        private readonly G726Decoder _decoder;

        public G726DecodingStrategy(AudioFrameInfo frameInfo)
        {
            _decoder = new G726Decoder(frameInfo);
        }

        protected override void DecodeTo(byte[] data, Stream outputStream)
        {
            _decoder.Decode(data, outputStream);

            using (var memoryStream = new MemoryStream())
            {
                // Decode leaves the position at the end, so the stream is rewound. It is the empty
                // MemoryStream from BaseDecodingStrategy, so only this call's PCM is re-encoded.
                outputStream.Seek(0, SeekOrigin.Begin);
                outputStream.CopyTo(memoryStream);
                var encodedBytes = MuLawEncoder.MuLawEncode(memoryStream.ToArray());
                outputStream.SetLength(0);
                outputStream.Write(encodedBytes, 0, encodedBytes.Length);
            }
        }
    }
}

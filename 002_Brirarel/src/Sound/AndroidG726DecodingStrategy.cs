/*
 * Fits G726Decoder into BaseDecodingStrategy: a decoder built from the frame info decodes each
 * data block directly into the given output stream.
 */
using Common.Helpers;
using Common.Sound;
using Common.Sound.G726;
using Common.Util;
using System.IO;

namespace Brirarel.Sound
{
	public class AndroidG726DecodingStrategy : BaseDecodingStrategy
	{
		private readonly G726Decoder _decoder;

		public AndroidG726DecodingStrategy(AudioFrameInfo frameInfo)
		{
			_decoder = new G726Decoder(frameInfo);
		}

		protected override void DecodeTo(byte[] data, Stream outputStream)
		{
			_decoder.Decode(data, outputStream);
		}
	}
}

using System;
using Android.Media;

namespace Brirarel.Util
{
	/// <summary>
	/// Whether the device has a decoder for the compressed video formats; MJPEG needs none.
	/// </summary>
	public class CodecAvailabilityProvider
	{
		private const string H264MimeType = "video/avc";
		private const string HevcMimeType = "video/hevc";

		public bool IsH264CodecAvailable()
		{
			return IsDecoderAvailable(H264MimeType);
		}

		public bool IsHevcCodecAvailable()
		{
			return IsDecoderAvailable(HevcMimeType);
		}

		/// <summary>
		/// A decoder is made for the type and released at once: the device has none when that throws.
		/// </summary>
		private static bool IsDecoderAvailable(string mimeType)
		{
			try
			{
				var decoder = MediaCodec.CreateDecoderByType(mimeType);
				if (decoder == null)
				{
					return false;
				}

				decoder.Release();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}

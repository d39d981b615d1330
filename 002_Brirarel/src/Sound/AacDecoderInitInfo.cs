using Android.Media;

namespace Brirarel.Sound
{
	/// <summary>
	/// Parameters used to build the AAC codec format and its two-byte codec-specific data.
	/// </summary>
	public class AacDecoderInitInfo
	{
		/// <summary>
		/// Частота дискретизации
		/// </summary>
		public int SampleRate { get; set; }

		/// <summary>
		/// Подпрофиль AAC (кодек AAC-LC, кодек HE-AAC и другие).
		/// </summary>
		public MediaCodecProfileType AacProfile { get; set; }

		/// <summary>
		/// Количество записываемых каналов
		/// </summary>
		public int NumberOfChannels { get; set; }

		/// <summary>
		/// Channel count is written into 4 bits of the codec-specific data, so values above 15
		/// overflow into other fields.
		/// </summary>
		public AacDecoderInitInfo(int sampleRate, MediaCodecProfileType aacProfile, int numberOfChannels)
		{
			SampleRate = sampleRate;
			AacProfile = aacProfile;
			NumberOfChannels = numberOfChannels;
		}
	}
}

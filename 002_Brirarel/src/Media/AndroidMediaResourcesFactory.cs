/*
 * Creates a new Android audio player or recorder on each call; callers own each instance.
 */
using Android.Media;
using Core.Helpers.Media;

namespace Brirarel.Media
{
	internal class AndroidMediaResourcesFactory : IMediaResourcesFactory
	{
		public IAudioPlayer GetAudioPlayer()
		{
			return new AndroidAudioPlayer();
		}

		public IAudioRecorder GetAudioRecorder()
		{
			return new AndroidAudioRecorder();
		}
	}
}

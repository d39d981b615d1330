namespace Common.Helpers
{
    /// <summary>
    /// Whether the camera's sound is to be requested with the video.
    /// </summary>
    public class AudioPlayingParams
    {
        public AudioPlayingParams(bool isSoundEnabled)
        {
            IsSoundEnabled = isSoundEnabled;
        }

        public bool IsSoundEnabled { get; }
    }
}

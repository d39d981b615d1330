namespace Common.Util
{
    /// <summary>
    /// Makes a new frame source for one channel's stream.
    /// </summary>
    public interface IRawFrameProviderFactory
    {
        /// <summary>
        /// bufferSize is how many frames the source may keep; 0 leaves it to the source.
        /// </summary>
        IRawFrameProvider CreateRawFrameProvider(int bufferSize = 0);
    }
}

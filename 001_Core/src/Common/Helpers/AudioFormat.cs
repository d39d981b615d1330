namespace Common.Helpers
{
    /// <summary>
    /// Sound formats of the camera's audio stream, parsed case-insensitively from its content type
    /// ("audio, MediaType=G726, …").
    /// </summary>
    public enum AudioFormat
    {
        Unknown,
        G711A,
        G711U,
        G726,
        Aac
    }
}

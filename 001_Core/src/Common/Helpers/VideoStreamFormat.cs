namespace Common.Helpers
{
    /// <summary>
    /// Video codec of a stream, parsed by name from the StreamFormat attribute of the server's
    /// configuration. JPEG and VideoOnDemand (the grid's frames transcoded on request) are MJPEG,
    /// Hevc and H265 are HEVC, and Unknown is NotSelected.
    /// </summary>
    public enum VideoStreamFormat
    {
        NotSelected,
        MJPEG,
        H264,
        HEVC,
        Unknown = NotSelected,
        Mjpeg = MJPEG,
        JPEG = MJPEG,
        VideoOnDemand = MJPEG,
        Hevc = HEVC,
        H265 = HEVC
    }
}

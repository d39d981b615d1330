namespace Core.Helpers.Video.Hevc
{
    /// <summary>
    /// Frame kind from the content type: "video, hevc, i-frame" or "video, hevc, p-frame".
    /// </summary>
    public enum HevcFrameType
    {
        Unknown,
        IFrame,
        PFrame
    }
}

namespace Common.Helpers
{
    /// <summary>
    /// What a stream is opened for. Live video is also spelled RealtimeVideo, ShowRealTime (grid
    /// cells) and StreamModeRealTime, the archive StreamModeArchive: they are one mode each.
    /// </summary>
    public enum VideoModeTypes
    {
        Realtime,
        Archive,
        Ptz,
        RealtimeVideo = Realtime,
        ShowRealTime = Realtime,
        StreamModeRealTime = Realtime,
        StreamModeArchive = Archive
    }
}

namespace Common.Helpers
{
    /// <summary>
    /// Which stream of a camera is wanted. Main and Alternative are the names the server's
    /// configuration gives its streams (and the names sent back to it); Mobile is the server's
    /// MJPEG transcoding. highres, midres, autoqua and maxres are the quality the user picks in
    /// fullscreen; that choice is kept by number in the "pref_last_stream_type" preference, whose
    /// default 2 is midres.
    /// </summary>
    public enum StreamType
    {
        NotSelected = 0,
        highres = 1,
        midres = 2,
        autoqua = 3,
        maxres = 4,
        Main = 5,
        Alternative = 6,
        Mobile = 7,
        MainStream = Main,
        SecondaryStream = Alternative,
        Substream = Alternative
    }
}

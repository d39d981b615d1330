namespace Core.Helpers.Video.Hevc
{
    /// <summary>
    /// H.265 nal_unit_type values; the frame data are the types outside the parameter sets.
    /// </summary>
    public enum HevcNalUnitType : byte
    {
        Vps = 32,
        Sps = 33,
        Pps = 34
    }
}

namespace Core.Helpers.Util
{
    /// <summary>
    /// H.264 NAL unit kinds the player tells apart (see H264Helper.GetNalUnitType).
    /// </summary>
    public enum NalUnitType
    {
        Unknow,
        Empty,
        Frame,
        Text,
        Sps,
        Pps,
        ParamsSetSps = Sps
    }
}

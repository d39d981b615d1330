namespace Common.Helpers
{
    /// <summary>
    /// Archive playback speeds offered to the user; ArchiveHelper.SpeedValue gives the factor sent
    /// to the server. Speed1 is S1.
    /// </summary>
    public enum ArchiveSpeedValue
    {
        SMin,
        S0_25,
        S0_6,
        S1,
        S2,
        S4,
        S8,
        x10,
        S16,
        Speed1 = S1
    }
}

namespace Core.Helpers
{
    /// <summary>
    /// Home of general extension helpers; the code-built servers page imports it statically. None
    /// are needed yet.
    /// </summary>
    public static class Extensions
    {
    }
}

namespace Core.Helpers.Storage
{
    /// <summary>
    /// Kind of stored server; the numeric value doubles as the server-list tab index.
    /// </summary>
    public enum ServerType
    {
        SelfManaged = 0,
        Cloud = 1,

        /// <summary>
        /// Older spelling of SelfManaged, still used by push code; the same value.
        /// </summary>
        SelfManagedServer = SelfManaged
    }
}

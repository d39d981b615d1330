namespace Core.Helpers.Storage
{
    /// <summary>
    /// What happened to a view of the current server.
    /// </summary>
    public enum ViewsChangedAction
    {
        Add,
        Remove,
        Update
    }
}

namespace Core.Helpers.Storage
{
    /// <summary>
    /// Moves servers kept by older app versions into IServersStorage; run once at start-up.
    /// </summary>
    public interface IServersMigrator
    {
        void MigrateServersFromOldFormatIfNeed();
    }
}

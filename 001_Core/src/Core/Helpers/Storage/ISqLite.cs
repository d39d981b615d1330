using SQLite;

namespace Core.Helpers.Storage
{
    /// <summary>
    /// Platform access to the app's SQLite database file.
    /// </summary>
    public interface ISqLite
    {
        SQLiteConnection GetSqLiteConnection();
    }
}

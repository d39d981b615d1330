/*
 * Hands out SQLite connections to "storage.db" in the app's personal folder. Each call opens a new
 * connection, which the caller must dispose.
 */
using System;
using Core.Helpers.Storage;
using SQLite;

namespace Brirarel.SmartAssistant
{
    public class SqLiteAndroid : ISqLite
    {
        private const string DatabaseName = "storage.db";

        public SQLiteConnection GetSqLiteConnection()
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var databasePath = System.IO.Path.Combine(documentsPath, DatabaseName);
            return new SQLiteConnection(databasePath);
        }
    }
}

/*
 * Opens the legacy SQLite database as a lazily created singleton and reads its stored servers. The
 * constructor links the server, grid, camera and security object table objects to each other.
 * GetDatabase hands out one cached writable connection, reopening it when it is closed or
 * disposed, and GetServers reads through it. One lock guards both singleton creation and
 * connection handling, and failures are logged and turned into null or an empty list.
 */
using Android.Content;
using Android.Database.Sqlite;
using Manager;
using Brirarel.Storage;
using System;
using System.Collections.Generic;

namespace Brirarel.Migration
{
    /// <summary>
    /// Работа с базами данных (устаревш.)
    /// </summary>
    [Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public class ObsoleteSqLiteDatabaseManager
    {
        private static ObsoleteSqLiteDatabaseManager _instance;
        private static readonly object LockObj = new object();

        private SQLiteDatabase _db;

        private DbOpenHelper _dbOpenHelper;

        private readonly ServerTable _serverTable;

        private ObsoleteSqLiteDatabaseManager()
        {
            _serverTable = new ServerTable();

            var gridTable = new GridTable();
            var cameraTable = new CameraTable();
            var securityObjectTable = new SecurityObjectTable();

            // settings up the relations
            _serverTable.SetCameraTable(cameraTable);
            _serverTable.SetGridTable(gridTable);
            _serverTable.SetSecurityObjecttable(securityObjectTable);

            securityObjectTable.SetServerTable(_serverTable);

            gridTable.SetServerTable(_serverTable);
            gridTable.SetCameraTable(cameraTable);

            cameraTable.SetSecurityObjecttable(securityObjectTable);
            cameraTable.SetGridTable(gridTable);
            cameraTable.SetServerTable(_serverTable);
        }

        public static ObsoleteSqLiteDatabaseManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner one stops two threads that both saw null from building two
                // instances.
                if (_instance == null)
                    lock (LockObj)
                    {
                        if (_instance == null) _instance = new ObsoleteSqLiteDatabaseManager();
                    }

                return _instance;
            }
        }

        public SQLiteDatabase GetDatabase(Context context)
        {
            lock (LockObj)
            {
                try
                {
                    try
                    {
                        // Reuses the open connection; a closed one gets a fresh helper after the
                        // old helper is closed.
                        if (_db != null && _db.IsOpen) return _db;
                        if (_dbOpenHelper != null) _dbOpenHelper.Close();

                        _dbOpenHelper = new DbOpenHelper(context);
                        _db = _dbOpenHelper.WritableDatabase;
                    }
                    catch (ObjectDisposedException)
                    {
                        // If the cached objects were disposed, the same rebuild is tried once
                        // more.
                        if (_dbOpenHelper != null) _dbOpenHelper.Close();

                        _dbOpenHelper = new DbOpenHelper(context);
                        _db = _dbOpenHelper.WritableDatabase;
                    }

                    return _db;
                }
                catch (Exception exc)
                {
                    // Any other failure is logged and yields null instead of an exception.
                    AndroidApplicationManager.Log.LogError(exc, "64E75C9D-FA8E-4519-B09C-BC0C8707AD1F", "Failed to open the database");
                    return null;
                }
            }
        }

        public List<Server> GetServers(Context context)
        {
            try
            {
                var database = GetDatabase(context);
                return _serverTable.GetServers(database);
            }
            catch (Exception exc)
            {
                // Read errors are logged and reported as an empty list, so callers cannot tell
                // them apart from an empty table.
                AndroidApplicationManager.Log.LogError(exc, "1FDF8332-9985-4CBF-9B6B-CBDFA121E495", "Failed to read servers list from the database");
                return new List<Server>();
            }
        }
    }
}

/*
 * Process-wide access point for the app database. A lazily created singleton keeps one
 * DbOpenHelper and one writable connection, and rebuilds both under a lock when the connection is
 * missing, closed or disposed. The notification methods get the connection through it and hand the
 * SQL to PushNotificationTable. They log any failure instead of throwing.
 */
using Android.Content;
using Android.Database.Sqlite;
using Core.Helpers.PushNotification;
using Manager;
using System;
using Debug = System.Diagnostics.Debug;

namespace Brirarel.Storage
{    
        public class SqLiteDatabaseManager
    {
        private static SqLiteDatabaseManager _instance;
        /// <summary>
        /// A single lock guards both singleton creation and the connection fields.
        /// </summary>
        private static readonly object LockObj = new object();
        private SQLiteDatabase _db;        
        private DbOpenHelper _dbOpenHelper;

        public static SqLiteDatabaseManager Instance
        {
            get
            {
                // Double-checked creation. The outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from
                // creating two instances.
                if (_instance == null)
                {
                    lock (LockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new SqLiteDatabaseManager();
                        }
                    }
                }

                return _instance;
            }
        }
        private readonly PushNotificationTable _pushNotificationTable;
        
        private SqLiteDatabaseManager()
        {
            _pushNotificationTable = new PushNotificationTable();
        }

        public SQLiteDatabase GetDatabase(Context context)
        {
            lock (LockObj)
            {
               try
                {
                    try
                    {
                        // An open connection is reused, and the context passed in is then ignored.
                        if (_db != null && _db.IsOpen)
                            return _db;

                        // The old helper is closed before a new one replaces it.
                        _dbOpenHelper?.Close();                    
                        _dbOpenHelper = new DbOpenHelper(context);
                        _db = _dbOpenHelper.WritableDatabase;
                    }
                    catch (ObjectDisposedException)
                    {
                        // If _db or the helper was a disposed wrapper, the helper and connection
                        // are built once more the same way.
                        _dbOpenHelper?.Close();                    
                        _dbOpenHelper = new DbOpenHelper(context);
                        _db = _dbOpenHelper.WritableDatabase;
                    }

                    return _db;
                }
                catch (System.Exception e)
                {
                    // Any other failure, including one during the retry, is logged and null is
                    // returned.
                    AndroidApplicationManager.Log.LogError(e,
                        "64E75C9D-FA8E-4519-B09C-BC0C8707AD1F", "Ошибка при открытии базы данных");

                    return null;
                }
            }
        }
        
        public void InsertNotification(Context context, INotificationMessage message)
        {
            try
            {
                var db = GetDatabase(context);

                // A null database makes the insert throw, and the catch below logs that.
                _pushNotificationTable.InsertNotification(db, message);

            }
            catch (System.Exception e)
            {

                AndroidApplicationManager.Log.LogError(e, "5C22A155-4127-4FFD-B0EA-E45BF0565C11",
                    "Ошибка при добавлении уведомления в базу данных");

            }
        }

        /// <summary>
        /// Runs the same way as InsertNotification, except that it clears every stored
        /// notification.
        /// </summary>
        public void DeleteNotifications(Context context)
        {
            try
            {
                var db = GetDatabase(context);

                _pushNotificationTable.DeleteNotifications(db);

            }
            catch (System.Exception e)
            {

                AndroidApplicationManager.Log.LogError(e, "5C22A155-4127-4FFD-B0EA-E45BF0565C11",
                    "Ошибка при удалении уведомлений из базы данных");

            }
        }
    }
    
}

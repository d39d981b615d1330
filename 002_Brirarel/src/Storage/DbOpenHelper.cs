/*
 * SQLiteOpenHelper for the app database. It places a file named db in the personal folder and
 * creates the notifications table when the database is first created. It turns on foreign-key
 * enforcement whenever a connection is configured or opened.
 */
using Android.Content;
using Android.Database.Sqlite;
using Manager;
using System;
using System.IO;

namespace Brirarel.Storage
{
    public class DbOpenHelper:SQLiteOpenHelper
    {
        private const string DbName = "db";

        /// <summary>
        /// This version is handed to SQLiteOpenHelper, and raising it routes through OnUpgrade,
        /// whose body is empty.
        /// </summary>
        private const int CurrentVersion = 5;

        private const string CreateTableCommonQuery = "create table if not exists";

       public DbOpenHelper (Context context):base (context, GetDbPath(), null, CurrentVersion)
        {

        }

       public override void OnCreate (SQLiteDatabase db)
        {
            try
            {
                // Builds "create table if not exists notifications(...);", so running it against
                // an existing table has no effect.
                db.ExecSQL(CreateTableCommonQuery + " " + PushNotificationTable.DatabaseName +
                           PushNotificationTable.GetColumnsQuery() + ";");                
            }
            catch (Exception e)
            {
                // A failure is only logged, so the helper then treats the database as created.
                AndroidApplicationManager.Log?.LogError(e, "61A400D0-992F-4F08-8D46-A9FD3C4F61BC", "Ошибка при инициализации базы данных");
            }

        }

       public override void OnOpen(SQLiteDatabase db)
       {
           base.OnOpen(db);
           db.ExecSQL("PRAGMA foreign_keys = ON;");
       }

       public override void OnConfigure(SQLiteDatabase db)
       {
           base.OnConfigure(db);
           db.ExecSQL("PRAGMA foreign_keys = ON;");
       }

       public override void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion)
       {
        }

       private static string GetDbPath()
       {
            // Passing a full path makes SQLiteOpenHelper open this exact file.
            var docFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            return Path.Combine(docFolder, DbName);           
       }        
    }
}

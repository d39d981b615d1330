/*
 * Describes the notifications SQLite table. It holds the column names as shared constants and
 * builds the column list used by DbOpenHelper's create statement. Its helpers clear the table and
 * insert one message. Callers pass in an open database, and the table object holds no connection
 * of its own.
 */
using Android.Content;
using Android.Database.Sqlite;
using Core.Helpers.PushNotification;
using System.Linq;
using Debug = System.Diagnostics.Debug;

namespace Brirarel.Storage
{
    public class PushNotificationTable:SqLiteTable
    {
        /// <summary>
        /// Android cursor adapters expect the row id column to be named _id.
        /// </summary>
        public static readonly string ColumnId = "_id";
        public static readonly string ColumnSenderId = "sender_id";
        public static readonly string ColumnSubjectId = "subject_id";
        public static readonly string ColumnTimestamp = "timestamp";
        public static readonly string ColumnSenderName = "sender_name";
        public static readonly string ColumnSubjectName = "subject_name";
        public static readonly string ColumnBody = "body";
        public static readonly string ColumnViewed = "viewed";
        public static readonly string ColumnServerId = "server_id";
        /// <summary>
        /// This is the table name used by the create statement and by delete and insert here.
        /// </summary>
        public static readonly string DatabaseName = "notifications";

        public static string GetColumnsQuery()
        {
            // Yields "(_id integer primary key autoincrement, sender_id text, ... server_id
            // text)", which is appended right after the table name.
            return "(" + ColumnId + " integer primary key autoincrement, "
                   + ColumnSenderId + " text, "
                   + ColumnSubjectId + " text, "
                   + ColumnTimestamp + " integer, "
                   + ColumnSenderName + " text, "
                   + ColumnSubjectName + " text, "
                   + ColumnBody + " text, "
                   + ColumnViewed + " integer, "
                   + ColumnServerId + " text)";
        }

        public void DeleteNotifications(SQLiteDatabase db)
        {
            // Removes every row but keeps the table.
            db.ExecSQL("delete from" + " " + DatabaseName);
        }

        public void InsertNotification(SQLiteDatabase db, INotificationMessage message)
        {
            var contentValues = new ContentValues();

            // The ids are stored as strings in text columns.
            contentValues.Put(ColumnSenderId, message.SenderId.ToString());
            contentValues.Put(ColumnBody, message.Body);
            contentValues.Put(ColumnSenderName, message.SenderName);
            contentValues.Put(ColumnSubjectId, message.SubjectId.ToString());
            contentValues.Put(ColumnSubjectName, message.SubjectName);
            // ToBinary packs the DateTime ticks and kind into one long, so reading it back needs
            // DateTime.FromBinary.
            contentValues.Put(ColumnTimestamp, message.Timestamp.ToBinary());
            contentValues.Put(ColumnViewed, message.IsViewed);

            // _id is left out so SQLite assigns it, and server_id is not set, so it stays null.
            db.Insert(DatabaseName, null, contentValues);
        }
        
    }
}

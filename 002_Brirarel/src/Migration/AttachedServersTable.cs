/*
 * Keeps a SQLite table of attached servers, each row tied to a main server through that server's
 * integer row id. Every public method first looks up the main server's GUID through the injected
 * ServerTable. When no row matches, it returns without change or with an empty list; otherwise it
 * inserts, reads or deletes rows by that integer id. Cursors opened here are closed in finally
 * blocks, including on early return.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Database.Sqlite;
using Brirarel.Storage;
using Server = Manager.Server;

namespace Brirarel.Migration
{
    /// <summary>
    /// использовать IServersStorage
    /// не использовать с версии 3.3, оставлено для совместимости
    /// </summary>
    [Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public class AttachedServersTable: SqLiteTable
    {
        #region Private Fields

        /// <summary>
        /// Needed by every public method to turn a server GUID into its integer row id.
        /// </summary>
        private readonly ServerTable _serverTable;

        #endregion Private Fields

        #region Public Fields

        /// <summary>
        /// These names make up the schema built by GetColumnsQuery and are used again when reading
        /// rows, so a change here must match any existing table.
        /// </summary>
        public static readonly string TableName = "attached_servers_table";
        public static readonly string Id = "_id";
        public static readonly string MainServerIdColumn = "main_server_id";
        public static readonly string AttachedServerIdColumn = "attached_server_id";
        public static readonly string AttachedServerNameColumn = "attached_server_name";
        public static readonly string AttachedServerUrlColumn = "attached_server_url";

        #endregion Public Fields

        #region Public Constructors

        public AttachedServersTable(ServerTable serverTable)
        {
            _serverTable = serverTable;
        }

        #endregion Public Constructors

        #region Public Methods

        public static string GetColumnsQuery()
        {
            // Produces the parenthesised column list for a create statement. The attached server
            // id is kept as GUID text, and main_server_id references the server table's id column
            // with on delete cascade. Deleting a server row therefore also deletes its attached
            // rows when SQLite enforces foreign keys.
            return "(" +
                   Id + " integer primary key autoincrement, " +
                   AttachedServerIdColumn + " text, " +
                   AttachedServerNameColumn + " text, " + 
                   AttachedServerUrlColumn + " text, " +
                   MainServerIdColumn + " integer, " +
                   $"foreign key({MainServerIdColumn}) references {ServerTable.DatabaseName}({ServerTable.ColumnId}) on delete cascade)";
        }

        public void AddAttachedServer(SQLiteDatabase db, Guid mainServerId, Guid attachedServerId, string attachedServerName, string attachedServerUrl)
        {
            ICursor serverCursor = null;

            try
            {
                serverCursor = _serverTable.GetServerCursorById(db, mainServerId);
                // An unknown main server is not an error; the call just writes nothing.
                if (serverCursor.Count == 0)
                {
                    return;
                }

                var mainServerIdInDbId = GetId(serverCursor, ServerTable.ColumnId);
                var values = new ContentValues();
                // Stored as the GUID's string form, which GetAttachedServerFromCursor turns back
                // into a Guid with Guid.Parse.
                values.Put(AttachedServerIdColumn, attachedServerId.ToString());
                values.Put(AttachedServerNameColumn, attachedServerName);
                values.Put(AttachedServerUrlColumn, attachedServerUrl);
                values.Put(MainServerIdColumn, mainServerIdInDbId);
                db.Insert(TableName, null, values);
            }
            finally
            {
                serverCursor?.Close();
            }
        }

        public IEnumerable<AttachedServerInfo> GetAttachedServers(SQLiteDatabase db, Server server)
        {
            ICursor serverCursor = null;
            ICursor attachedServersCursor = null;
            List<AttachedServerInfo> attachedServers = new List<AttachedServerInfo>();

            try
            {
                // The main server is looked up by its FindServ value.
                var serverId = server.FindServ;
                serverCursor = _serverTable.GetServerCursorById(db, serverId);
                if (serverCursor.Count == 0)
                {
                    return attachedServers;
                }

                var id = GetId(serverCursor, ServerTable.ColumnId);
                // Selects by the integer row id, not by the GUID.
                attachedServersCursor = db.RawQuery($"select * from {TableName} where {MainServerIdColumn} = {id}", null);
                var count = attachedServersCursor.Count;
                if (count == 0)
                {
                    return attachedServers;
                }

                attachedServersCursor.MoveToFirst();

                // Reads exactly count rows and moves on only while the cursor is not on the last
                // row, so it never steps past the end.
                for (int k = 0; k < count; k++)
                {
                    var attachedServer = GetAttachedServerFromCursor(attachedServersCursor);
                    attachedServers.Add(attachedServer);

                    if (!attachedServersCursor.IsLast)
                    {
                        attachedServersCursor.MoveToNext();
                    }
                }

                // The list is complete before the finally block closes both cursors, so it does
                // not depend on them.
                return attachedServers;
            }
            finally
            {
                serverCursor?.Close();
                attachedServersCursor?.Close();
            }
        }

        public void RemoveAttachedServers(SQLiteDatabase db, Guid mainServerId)
        {
            ICursor serverCursor = null;

            try
            {
                serverCursor = _serverTable.GetServerCursorById(db, mainServerId);
                if (serverCursor.Count == 0)
                {
                    return;
                }

                var id = GetId(serverCursor, ServerTable.ColumnId);
                // Removes every attached row of this main server at once.
                db.ExecSQL($"delete from {TableName} where {MainServerIdColumn} = {id}");
            }
            finally
            {
                serverCursor?.Close();
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Looks up the three column indexes by name for the current row. Guid.Parse throws
        /// FormatException on text that is not a GUID, so GetAttachedServers then ends without a
        /// result, although its finally block still closes the cursors.
        /// </summary>
        private AttachedServerInfo GetAttachedServerFromCursor(ICursor attachedServersCursor)
        {
            var attachedServerIdColumnIndex = attachedServersCursor.GetColumnIndex(AttachedServerIdColumn);
            var attachedServerNameColumnIndex = attachedServersCursor.GetColumnIndex(AttachedServerNameColumn);
            var attachedServerUlrColumnIndex = attachedServersCursor.GetColumnIndex(AttachedServerUrlColumn);
            var attachedServerIdStr = attachedServersCursor.GetString(attachedServerIdColumnIndex);
            var attachedServerName = attachedServersCursor.GetString(attachedServerNameColumnIndex);
            var attachedServerUlr = attachedServersCursor.GetString(attachedServerUlrColumnIndex);
            var attachedServerId = Guid.Parse(attachedServerIdStr);
            return new AttachedServerInfo(attachedServerUlr, attachedServerName, attachedServerId);
        }

        #endregion Private Methods
    }
}

/*
 * Stores security objects in the SQLite table "secobjects". Each row is owned by a server row and
 * may point to a parent security object row, which forms a tree per server. Each lookup first
 * resolves the server Guid to its integer row id through the ServerTable passed to SetServerTable,
 * which must be set first. The lookups return null or nothing when the server is absent.
 * InsertSecurityObject inserts or updates by server and Guid. The getters hand open cursors to the
 * caller, and GetSecurityObjectCameras reaches the camera table through the security object's _id.
 */
using Android.Content;
using Android.Database;
using Android.Database.Sqlite;
using System;

namespace Brirarel.Migration
{
    [System.Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public class SecurityObjectTable : Storage.SqLiteTable
    {
        public static readonly string ColumnId = "_id";
        public static readonly string ColumnGuid = "guid";
        public static readonly string ColumnServerId = "server_id";
        public static readonly string ColumnParentSecObject = "parent_id";
        public static readonly string ColumnName = "secobject_name";

        public static readonly string DatabaseName = "secobjects";

        private ServerTable _serverTable;

        #region Query Builders

        public static string GetColumnsQuery()
        {
            // parent_id references this same table's _id without cascade. Deleting a server
            // cascades to its security objects.
            return "(" + ColumnId + " integer primary key autoincrement, " +
                    ColumnServerId + " integer, " + ColumnGuid + " text, " +
                    ColumnName + " text, " + ColumnParentSecObject + " integer," +
                    "foreign key(" + ColumnServerId + ") references " + ServerTable.DatabaseName +
                    "(" + ServerTable.ColumnId + ") on delete cascade, " +
                    "foreign key(" + ColumnParentSecObject + ") references " + DatabaseName + "(" + ColumnId + "))";
        }

        #endregion

        #region Functionality

        /// <summary>
        /// Must be set before any other instance method, since all of them resolve the server
        /// through it.
        /// </summary>
        public void SetServerTable(ServerTable serverTable)
        {
            _serverTable = serverTable;
        }

        public void InsertSecurityObject(SQLiteDatabase db, Guid serverId, Guid secObjectId, Guid parent, string secObjectName)
        {
            ICursor serverCursor = null;
            ICursor parentCursor = null;
            ICursor curs = null;
            try
            {
                serverCursor = _serverTable.GetServerCursorById(db, serverId);
                // For an unknown server nothing is written.
                if (serverCursor.Count == 0)
                {
                    return;
                }

                // The parent is looked up by Guid under the same server. Because the server
                // exists, this cursor is not null, and an empty cursor means the parent has not
                // been stored yet.
                parentCursor = GetSecObjectCursor(db, serverId, parent);

                var serverDbId = GetId(serverCursor, ServerTable.ColumnId);
                var secObjectCursor = new ContentValues();

                secObjectCursor.Put(ColumnGuid, secObjectId.ToString());
                secObjectCursor.Put(ColumnServerId, serverDbId);
                secObjectCursor.Put(ColumnName, secObjectName);

                // A parent that is not stored yet gets NULL. A child inserted before its parent
                // stays unlinked until it is written again after the parent.
                if (parentCursor.Count == 0)
                {
                    secObjectCursor.PutNull(ColumnParentSecObject);
                }
                else
                {
                    var parentSecObjectId = GetId(parentCursor, ColumnId);
                    secObjectCursor.Put(ColumnParentSecObject, parentSecObjectId);
                }

                // Looks for an existing row with the same server and Guid to choose between insert
                // and update.
                curs = db.RawQuery("select * from " + DatabaseName + " " +
                    string.Format("where {0} = {1} and {2} = \"{3}\"", ColumnServerId, serverDbId, ColumnGuid, secObjectId), null);

                if (curs.Count == 0)
                {
                    db.Insert(DatabaseName, null, secObjectCursor);
                }
                else
                {
                    var id = GetId(curs, ColumnId);
                    // Updating by _id keeps the row id, so children that already point to this row
                    // stay linked.
                    db.Update(DatabaseName, secObjectCursor, string.Format("{0} = {1}", ColumnId, id), null);
                }
            }
            finally
            {
                if (serverCursor != null)
                {
                    serverCursor.Close();
                }
                if (parentCursor != null)
                {
                    parentCursor.Close();
                }
                if (curs != null)
                {
                    curs.Close();
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown server. Otherwise it returns a cursor the caller must close,
        /// which is empty when the Guid is not stored.
        /// </summary>
        public ICursor GetSecObjectCursor(SQLiteDatabase db, Guid serverId, Guid secObjectId)
        {
            ICursor serverCursor = null;
            try
            {
                serverCursor = _serverTable.GetServerCursorById(db, serverId);
                if (serverCursor.Count == 0)
                {
                    return null;
                }

                var serverDbId = GetId(serverCursor, ServerTable.ColumnId);

                return db.RawQuery("select * from " + DatabaseName + 
                    " where " + string.Format("{0} = \"{1}\" and {2} = {3}", ColumnGuid, secObjectId, ColumnServerId, serverDbId), null);
            }
            finally
            {
                if (serverCursor != null)
                {
                    serverCursor.Close();
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown server. Otherwise it returns all security objects of that
        /// server in an open cursor that the caller closes.
        /// </summary>
        public ICursor GetServersSecurityObjects(SQLiteDatabase db, Guid serverId)
        {
            ICursor serverCursor = null;
            try
            {
                serverCursor = _serverTable.GetServerCursorById(db, serverId);
                if (serverCursor.Count == 0)
                {
                    return null;
                }

                var serverDbId = GetId(serverCursor, ServerTable.ColumnId);

                var cursor = db.RawQuery("select * from " + DatabaseName + " where " + string.Format("{0} = {1}", ColumnServerId,
                    serverDbId), null);

                return cursor;
            }
            finally
            {
                if (serverCursor != null)
                {
                    serverCursor.Close();
                }
            }
        }

        public ICursor GetSecurityObjectCameras(SQLiteDatabase db, Guid serverId, Guid secObjectId)
        {
            ICursor secObjectCursor = null;
            try
            {
                secObjectCursor = GetSecObjectCursor(db, serverId, secObjectId);
                // Null covers an unknown server and an empty cursor covers an unknown security
                // object; both make the method return null.
                if (secObjectCursor == null || secObjectCursor.Count == 0)
                {
                    return null;
                }
                // This value is the security object's own _id, which camera rows store in their
                // security object column.
                var serverDbId = GetId(secObjectCursor, ColumnId);

                var cursor = db.RawQuery("select * from " + CameraTable.DatabaseName + " where " +
                    string.Format("{0} = {1}", CameraTable.ColumnSecObjectId, serverDbId), null);
                return cursor;
            }
            finally
            {
                if (secObjectCursor != null)
                {
                    secObjectCursor.Close();
                }
            }
        }

        /// <summary>
        /// The caller keeps ownership of the cursor passed in. The method moves it to the first row
        /// but does not close it.
        /// </summary>
        public Guid GetParentSecurityObject(SQLiteDatabase db, ICursor secObjectCursor)
        {
            if (secObjectCursor == null || secObjectCursor.Count == 0)
            {
                return Guid.Empty;
            }

            secObjectCursor.MoveToFirst();

            var parenSecObjectColumnIndex = secObjectCursor.GetColumnIndex(ColumnParentSecObject);
            var parentSecObjectId = secObjectCursor.GetInt(parenSecObjectColumnIndex);

            // The stored parent_id is an integer row id, so the parent is found by _id, not by
            // Guid.
            var parentSecObjectCursor = db.RawQuery("select * from " + DatabaseName +
                string.Format(" where {0} = {1}", ColumnId, parentSecObjectId), null);
            // When no row has that _id, Guid.Empty is returned, the same result as for a null or
            // empty input cursor.
            if (parentSecObjectCursor.Count == 0)
            {
                return Guid.Empty;
            }
            parentSecObjectCursor.MoveToFirst();

            var guidColumn = parentSecObjectCursor.GetColumnIndex(ColumnGuid);
            var parentGuidString = parentSecObjectCursor.GetString(guidColumn);
            var parentGuid = Guid.Parse(parentGuidString);

            return parentGuid;
        }

        /// <summary>
        /// Fetches the security object cursor itself, reads the parent through the other overload,
        /// and closes the cursor afterwards.
        /// </summary>
        public Guid GetParentSecurityObject(SQLiteDatabase db, Guid serverId, Guid secObjId)
        {
            ICursor cursor = null;
            try
            {
                cursor = GetSecObjectCursor(db, serverId, secObjId);
                return GetParentSecurityObject(db, cursor);
            }
            finally
            {
                if (cursor != null)
                {
                    cursor.Close();
                }
            }
        }

        /// <summary>
        /// Removes every security object row of the server. For an unknown server nothing is
        /// deleted.
        /// </summary>
        public void DeleteServerSecurityObjects(SQLiteDatabase db, Guid serverId)
        {
            ICursor serverCursor = null;
            try
            {
                serverCursor = _serverTable.GetServerCursorById(db, serverId);
                if (serverCursor.Count == 0)
                {
                    return;
                }

                var serverDbId = GetId(serverCursor, ServerTable.ColumnId);

                db.Delete(DatabaseName, string.Format("{0} = {1}", ColumnServerId, serverDbId), null);
            }
            finally
            {
                if (serverCursor != null)
                {
                    serverCursor.Close();
                }
            }
        }

        #endregion
    }
}

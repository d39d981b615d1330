/*
 * Stores layout grids in the SQLite table "grids", each row tied to a server row through
 * server_id, and passes each grid's camera entries to CameraTable. Every public method first
 * resolves the server Guid to its integer row id through the ServerTable given to SetServerTable,
 * and returns early when that server is absent: with nothing, or with null from the cursor
 * methods. InsertGrid replaces any existing row with the same grid Guid. SwapGrids exchanges the
 * contents of two rows while their _id values stay in place. SetServerTable and SetCameraTable
 * must be called before the other instance methods, which dereference the stored tables.
 */
using Android.Content;
using Android.Database;
using Android.Database.Sqlite;
using Manager;
using System;

namespace Brirarel.Migration
{
    [System.Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public class GridTable : Storage.SqLiteTable
    {
        public static readonly string ColumnId = "_id";
        public static readonly string ColumnGuid = "guid";
        public static readonly string ColumnName = "name";
        public static readonly string ColumnType = "type";
        public static readonly string ColumnIsServerView = "is_server_view";
        public static readonly string ColumnServerId = "server_id";

        public static readonly string DatabaseName = "grids";

        private ServerTable _serverTable;
        private CameraTable _cameraTable;

        #region Query Builders

        public static string GetColumnsQuery()
        {
            // Builds the column list appended to a CREATE TABLE statement. Deleting a server row
            // cascades to its grids when SQLite foreign keys are enforced.
            return "(" + ColumnId + " integer primary key autoincrement, " +
                    ColumnServerId + " integer, " + ColumnGuid + " text, " + ColumnName + " text, " + ColumnType + " text, " + ColumnIsServerView + " integer, " +
                    "foreign key(" + ColumnServerId + ") references " + ServerTable.DatabaseName +
                    "(" + ServerTable.ColumnId + ") on delete cascade)";
        }

        #endregion

        #region Functionality

        /// <summary>
        /// Устанавливает соединение таблиц серверов и сеток, на снове которых будет реализован последун
        /// ющий функционал
        /// </summary>
        /// <param name="serverTable"></param>
        public void SetServerTable(ServerTable serverTable)
        {
            // Kept for the lifetime of this object and read by InsertGrid, DeleteGrid, both cursor
            // getters and SwapGrids.
            _serverTable = serverTable;
        }

        public void SetCameraTable(CameraTable cameraTable)
        {
            // Used by InsertGrid and SwapGrids to write each grid's camera entries.
            _cameraTable = cameraTable;
        }

        /// <summary>
        /// Добавляет сетку в БД
        /// </summary>
        /// <param name="serverId">Guid сервера</param>
        /// <param name="grid">Сетка</param>
        public void InsertGrid(SQLiteDatabase db, Guid serverId, UserView grid)
        {
            ICursor serverCursor = null;
            ICursor oldGrid = null;
            try
            {
                // For an unknown server the method returns without writing anything, so the grid
                // is silently dropped.
                serverCursor = _serverTable.GetServerCursorById(db, serverId);
                if (serverCursor.Count == 0)
                {
                    return;
                }
                var dict = grid.Dict;
                var serverDbId = GetId(serverCursor, ServerTable.ColumnId);
                var gridCursor = GetGridContentValues(grid, serverDbId);
                // Looks for an earlier row with the same grid Guid under the same server. The
                // server is known to exist at this point, so the cursor is not null.
                oldGrid = GetGridCursorById(db, grid.Id, serverId);
                if (oldGrid.Count > 0)
                {
                    // Deleting and then inserting gives replace semantics. The new row gets a
                    // fresh autoincrement _id, so a re-inserted grid moves to the end of the _id
                    // order.
                    DeleteGrid(db, serverId, grid.Id);
                }
                db.Insert(DatabaseName, null, gridCursor);
                // Each Dict entry is passed as key and value to InsertCamera. An empty Dict leaves
                // the grid with no cameras written.
                foreach (var camera in dict)
                {
                    _cameraTable.InsertCamera(db, serverId, grid.Id, camera.Key, camera.Value);
                }
            }
            finally
            {
                // Both cursors are closed on normal return, early return and exception. The null
                // checks cover lookups that were never reached.
                if (oldGrid != null)
                {
                    oldGrid.Close();
                }
                if (serverCursor != null)
                {
                    serverCursor.Close();
                }
            }
        }

        /// <summary>
        /// Удаляет сетку с выбранным Guid
        /// </summary>
        /// <param name="gridId">Id сетки</param>
        /// <param name="serverId">Id сервера</param>
        public void DeleteGrid(SQLiteDatabase db, Guid serverId, Guid gridId)
        {
            ICursor serverCursor = null;
            try
            {
                serverCursor = _serverTable.GetServerCursorById(db, serverId);
                if (serverCursor.Count == 0)
                {
                    return;
                }
                // Reads the server _id directly from the cursor's first row instead of through
                // GetId.
                serverCursor.MoveToFirst();
                var serverIdColumnIndex = serverCursor.GetColumnIndex(ServerTable.ColumnId);
                var serverDbId = serverCursor.GetInt(serverIdColumnIndex);
                // Compares against the Guid text that GetGridContentValues stores with
                // Guid.ToString(), so both sides use the same format. Zero matching rows is not an
                // error.
                db.Delete(DatabaseName, string.Format("{0} = \"{1}\" and {2} = {3}", ColumnGuid, gridId, ColumnServerId, serverDbId), null);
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
        /// Возвращает все сетки, закрепленные за указанным сервером
        /// </summary>
        /// <returns></returns>
        public ICursor GetGridsAttachedToServer(SQLiteDatabase db, Guid serverId)
        {
            ICursor serverCursor = null;
            try
            {
                serverCursor = _serverTable.GetServerCursorById(db, serverId);
                if (serverCursor.Count == 0)
                {
                    // A null result, not an empty cursor, signals an unknown server, so callers
                    // must check for both.
                    return null;
                }
                var serverDbId = GetId(serverCursor, ServerTable.ColumnId);

                var grids = db.RawQuery("select * from " + DatabaseName, null);

                // The returned cursor stays open and belongs to the caller, who must close it.
                // Only the server cursor is closed here.
                var cursor = db.RawQuery("select * from " + DatabaseName + " where " + ColumnServerId + " = " + serverDbId, null);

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

        /// <summary>
        /// Returns null for an unknown server. Otherwise it returns an open cursor over the rows
        /// that match both the grid Guid and the server, and the caller closes it.
        /// </summary>
        public ICursor GetGridCursorById(SQLiteDatabase db, Guid gridId, Guid serverId)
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

                return db.RawQuery("select * from " + DatabaseName + string.Format(" where {0} = \"{1}\" and {2} = {3}",
                    ColumnGuid, gridId, ColumnServerId, serverDbId), null);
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
        /// Меняет местами расположение grid
        /// </summary>
        /// <param name="firstGrid"></param>
        /// <param name="secondGrid"></param>
        /// <param name="serverId"></param>
        public void SwapGrids(SQLiteDatabase db, UserView firstGrid, UserView secondGrid, Guid serverId)
        {
            // Both grids must already exist under this server. If either one is missing, nothing
            // is changed.
            var firstGridCursor = GetGridCursorById(db, firstGrid.Id, serverId);
            if (firstGridCursor.Count == 0)
            {
                return;
            }

            var secondGridCursor = GetGridCursorById(db, secondGrid.Id, serverId);
            if (secondGridCursor.Count == 0)
            {
                return;
            }

            var serverCursor = _serverTable.GetServerCursorById(db, serverId);
            if (serverCursor.Count == 0)
            {
                return;
            }

            var firstGridDbId = GetId(firstGridCursor, ColumnId);
            var secondGridDbId = GetId(secondGridCursor, ColumnId);
            var serverDbId = GetId(serverCursor, ServerTable.ColumnId);

            var firstGridCursorValues = GetGridContentValues(firstGrid, serverDbId);
            var secondGridCursorValues = GetGridContentValues(secondGrid, serverDbId);

            var whereClause = ColumnId + " = ?";

            // The arguments are crossed: the first grid's values go into the row that held the
            // second grid, and the reverse. Example: the first grid is at _id 3 and the second at
            // _id 7. Afterwards row 7 holds the first grid's name, Guid and type and row 3 holds
            // the second's, so ordering by _id shows them swapped.
            var firstGridArgs = new[] { secondGridDbId.ToString() };
            var secondGridArgs = new[] { firstGridDbId.ToString() };

            db.Update(DatabaseName, firstGridCursorValues, whereClause, firstGridArgs);
            db.Update(DatabaseName, secondGridCursorValues, whereClause, secondGridArgs);

            // Camera rows for both grids are deleted and rebuilt from each grid's Cameras
            // collection. The stored cameras then follow the UserView objects passed in, not what
            // was previously in the database.
            _cameraTable.DeleteGridCameras(db, serverId, firstGrid);
            _cameraTable.DeleteGridCameras(db, serverId, secondGrid);
            foreach (var camera in firstGrid.Cameras)
            {
                _cameraTable.InsertCamera(db, serverId, firstGrid.Id, camera.Key, camera.Value);
            }

            foreach (var camera in secondGrid.Cameras)
            {
                _cameraTable.InsertCamera(db, serverId, secondGrid.Id, camera.Key, camera.Value);
            }

        }

        /// <summary>
        /// Collects the columns written for one grid row. _id is left out, so an insert assigns it
        /// and an update keeps it. The type column holds the enum name produced by ToString, not
        /// its numeric value.
        /// </summary>
        private ContentValues GetGridContentValues(UserView grid, int serverDbId)
        {
            var value = new ContentValues();
            value.Put(ColumnName, grid.Name);
            value.Put(ColumnGuid, grid.Id.ToString());
            value.Put(ColumnType, grid.GreedView.ToString());
            value.Put(ColumnServerId, serverDbId);
            value.Put(ColumnIsServerView, grid.IsServerView);
            return value;
        }

        #endregion
    }
}

/*
 * Keeps a SQLite table of cameras per server, and also writes and reads a pivot table that places
 * cameras at positions in grids. The related ServerTable, GridTable and SecurityObjectTable come
 * in through setters rather than the constructor, and each must be set before a method that uses
 * it runs. Most methods first turn server, grid or security object GUIDs into integer row ids
 * through those tables, and return early or return null when a lookup finds nothing. The camera
 * itself is matched by its GUID text within a server. Cursors handed back to callers stay open for
 * the callers to close.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Database.Sqlite;
using Common.Helpers;
using Brirarel.Storage;
using Camera = Manager.Camera;
using Server = Manager.Server;
using UserView = Manager.UserView;

namespace Brirarel.Migration
{
    /// <summary>
    /// использовать IServersStorage
    /// не использовать с версии 3.3, оставлено для совместимости
    /// </summary>
    [Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public class CameraTable: SqLiteTable
    {
        #region Private Fields

        /// <summary>
        /// Null until SetServerTable runs; almost every method dereferences it, so calling them
        /// earlier throws NullReferenceException.
        /// </summary>
        private ServerTable _serverTable;
        /// <summary>
        /// Used only by the second InsertCamera, GetCamerasAttachedToGrid and DeleteGridCameras;
        /// null until SetGridTable runs.
        /// </summary>
        private GridTable _gridTable;
        /// <summary>
        /// Used only by the first InsertCamera to find the security object row; null until
        /// SetSecurityObjecttable runs.
        /// </summary>
        private SecurityObjectTable _securityObjectTable;

        #endregion Private Fields

        #region Public Fields

        /// <summary>
        /// Integer row id; the update in InsertCamera targets a camera row by this value.
        /// </summary>
        public static readonly string ColumnId = "_id";
        /// <summary>
        /// The camera's GUID as text; GetCamera and DeleteCamera match on it.
        /// </summary>
        public static readonly string ColumnGuid = "guid";
        public static readonly string ColumnServerId = "server_id";
        public static readonly string ColumnSecObjectId = "security_object_id";
        public static readonly string ColumnName = "camera_name";
        public static readonly string ColumnDisabled = "is_disabled";
        public static readonly string ColumnSoundOn = "is_sound_on";
        public static readonly string ColumnPtzOn = "is_ptz_on";
        public static readonly string ColumnArchiveEnabled = "archive_enabled";
        public static readonly string ColumnRealtimeAllowed = "realtime_allowed";
        public static readonly string ColumnArchiveAllowed = "archive_allowed";
        public static readonly string ColumnMainStreamFormat = "main_stream_format";
        public static readonly string ColumnAlternativeStreamFormat = "alternative_stream_format";
        public static readonly string ColumnMainStreamRotationMode = "main_stream_rotation_mode";
        public static readonly string ColumnAlternativeStreamRotationMode = "alternative_stream_rotation_mode";
        /// <summary>
        /// Holds the indexInConfiguration passed to the first InsertCamera, which
        /// GetCameraConfigurationIndex reads back.
        /// </summary>
        public static readonly string ColumnConfigurationIndex = "index_in_configuration";
        /// <summary>
        /// The camera table's name, used in every query on camera rows.
        /// </summary>
        public static readonly string DatabaseName = "cameras";

        #endregion Public Fields

        #region Public Methods

        public static string GetColumnsQuery()
        {
            // Flags are integer columns, while enum values and GUIDs are text columns. server_id
            // cascades deletes from the server table; security_object_id has no delete action.
            return "(" +
                   ColumnId + " integer primary key autoincrement, " +
                   ColumnServerId + " integer, " +
                   ColumnSecObjectId + " integer, " +
                   ColumnDisabled + " integer, " +
                   ColumnSoundOn + " integer, " +
                   ColumnPtzOn + " integer, " +
                   ColumnArchiveEnabled + " integer, " +
                   ColumnRealtimeAllowed + " integer, " +
                   ColumnArchiveAllowed + " integer, " +
                   ColumnMainStreamFormat + " text, " +
                   ColumnAlternativeStreamFormat + " text, " +
                   ColumnMainStreamRotationMode + " text, " +
                   ColumnAlternativeStreamRotationMode + " text, " +
                   ColumnGuid + " text, " +
                   ColumnName + " text, " +
                   ColumnConfigurationIndex + " integer, " +
                   $"foreign key({ColumnServerId}) references {ServerTable.DatabaseName}({ServerTable.ColumnId}) on delete cascade, " +
                   $"foreign key({ColumnSecObjectId}) references {SecurityObjectTable.DatabaseName}({SecurityObjectTable.ColumnId}))";
        }

        /// <summary>
        /// Each setter only stores its table. The order among them does not matter, but every table
        /// a method uses must be set before that method is called.
        /// </summary>
        public void SetGridTable(GridTable gridTable)
        {
            _gridTable = gridTable;
        }

        public void SetSecurityObjecttable(SecurityObjectTable securityObjectTable)
        {
            _securityObjectTable = securityObjectTable;
        }

        public void SetServerTable(ServerTable serverTable)
        {
            _serverTable = serverTable;
        }

        /// <summary>
        /// Writes or updates one camera row for the server with all camera fields and
        /// indexInConfiguration; nothing is written when the server row is missing.
        /// </summary>
        public void InsertCamera(SQLiteDatabase db, Guid serverId, Guid secObjId, Camera camera, int indexInConfiguration)
        {
            var serverCursor = _serverTable.GetServerCursorById(db, serverId);
            if (serverCursor.Count == 0)
            {
                return;
            }

            // A missing security object does not stop the write; the camera is then stored with a
            // NULL security_object_id.
            var secObjCursor = _securityObjectTable.GetSecObjectCursor(db, serverId, secObjId);
            // -1 stands for no match and is turned into NULL at the check below.
            var secObjIdInDb = -1;
            if (secObjCursor.Count > 0)
            {
                secObjIdInDb = GetId(secObjCursor, SecurityObjectTable.ColumnId);
            }

            var serverIdInDatabase = GetId(serverCursor, ServerTable.ColumnId);
            var values = new ContentValues();
            values.Put(ColumnGuid, camera.Id.ToString());
            values.Put(ColumnServerId, serverIdInDatabase);
            values.Put(ColumnName, camera.Name);
            // Booleans go in as integers, which GetCamerasFromCursor reads back as true only when
            // the value is 1.
            values.Put(ColumnDisabled, camera.IsDisabled);
            // Enums are stored by member name and parsed back by name with Enum.Parse, so renaming
            // a member stops older rows from loading.
            values.Put(ColumnAlternativeStreamFormat, camera.AlternativeStreamFormat.ToString());
            values.Put(ColumnAlternativeStreamRotationMode, camera.AlternativeStreamRotationMode.ToString());
            values.Put(ColumnArchiveAllowed, camera.AllowedArchive);
            values.Put(ColumnArchiveEnabled, camera.IsArchivingEnabled);
            values.Put(ColumnMainStreamFormat, camera.MainStreamFormat.ToString());
            values.Put(ColumnMainStreamRotationMode, camera.MainStreamRotationMode.ToString());
            values.Put(ColumnPtzOn, camera.IsPtzOn);
            values.Put(ColumnRealtimeAllowed, camera.AllowedRealtime);
            values.Put(ColumnSoundOn, camera.IsSoundOn);
            values.Put(ColumnConfigurationIndex, indexInConfiguration);

            if (secObjIdInDb < 0)
            {
                values.PutNull(ColumnSecObjectId);
            }
            else
            {
                values.Put(ColumnSecObjectId, secObjIdInDb);
            }

            // Matches on server and camera GUID. An existing row is updated in place by its
            // integer id; otherwise a row is inserted. Repeated calls therefore keep one row per
            // camera and server.
            var existsCameraCursor = GetCamera(db, serverId, camera.Id);
            if (existsCameraCursor.Count > 0)
            {
                var cameraDbId = GetId(existsCameraCursor, ColumnId);
                db.Update(DatabaseName, values, $"{ColumnId} = {cameraDbId}", null);
            }
            else
            {
                db.Insert(DatabaseName, null, values);
            }

            serverCursor.Close();
            existsCameraCursor.Close();
            secObjCursor.Close();
        }

        /// <summary>
        /// Places a camera at a grid position by inserting one pivot row with the camera's GUID
        /// text, the grid's and server's integer row ids, and the position. Nothing is written if
        /// the server or grid is not found, and each call adds a new row.
        /// </summary>
        public void InsertCamera(SQLiteDatabase db, Guid serverId, Guid gridId, int position, Guid cameraId)
        {
            ICursor serverCursor = null;
            ICursor gridCursor = null;

            try
            {
                serverCursor = _serverTable.GetServerCursorById(db, serverId);
                
                if (serverCursor.Count == 0)
                {
                    return;
                }

                // The grid is looked up by both its GUID and the server GUID.
                gridCursor = _gridTable.GetGridCursorById(db, gridId, serverId);
                if (gridCursor.Count == 0)
                {
                    return;
                }

                var gridIdInDatabase = GetId(gridCursor, GridTable.ColumnId);

                var serverIdInDatabase = GetId(serverCursor, ServerTable.ColumnId);
                var values = new ContentValues();
                values.Put(GridsAndCamerasPivotTable.ColumnCameraId, cameraId.ToString());
                values.Put(GridsAndCamerasPivotTable.ColumnGridId, gridIdInDatabase);
                values.Put(GridsAndCamerasPivotTable.ColumnPosition, position);
                values.Put(GridsAndCamerasPivotTable.ColumnServerId, serverIdInDatabase);
                db.Insert(GridsAndCamerasPivotTable.DatabaseName, null, values);
            }
            finally
            {
                serverCursor?.Close();
                gridCursor?.Close();
            }
        }

        /// <summary>
        /// The server lookup only decides whether to go on; the delete filters on the camera GUID
        /// alone, so a matching row under any server is removed.
        /// </summary>
        public void DeleteCamera(SQLiteDatabase db, Guid serverId, Guid cameraId)
        {
            ICursor serverCursor = null;

            try
            {
                serverCursor = _serverTable.GetServerCursorById(db, serverId);

                if (serverCursor.Count == 0)
                {
                    return;
                }

                db.ExecSQL($"delete from {DatabaseName} where {ColumnGuid} = \"{cameraId}\"");
            }
            finally
            {
                serverCursor?.Close();
            }
        }

        /// <summary>
        /// Builds one Camera per row, starting from the first, and returns an empty list for an
        /// empty cursor; the cursor stays open for the caller. Column indexes are looked up once,
        /// and any flag value other than 1 reads as false. For example, a row with is_ptz_on 1 and
        /// is_sound_on 0 yields IsPtzOn true and IsSoundOn false.
        /// </summary>
        public List<Camera> GetCamerasFromCursor(ICursor cursor)
        {
            var cameraList = new List<Camera>();

            if (cursor.Count == 0)
            {
                return cameraList;
            }

            var guidColumnIndex = cursor.GetColumnIndex(ColumnGuid);
            var nameColumnIndex = cursor.GetColumnIndex(ColumnName);
            var alternativeStreamFormatColumnIndex = cursor.GetColumnIndex(ColumnAlternativeStreamFormat);
            var alternativeStreamRotationModeColumnIndex = cursor.GetColumnIndex(ColumnAlternativeStreamRotationMode);
            var archiveAllowedColumnIndex = cursor.GetColumnIndex(ColumnArchiveAllowed);
            var archiveEnabledColumnIndex = cursor.GetColumnIndex(ColumnArchiveEnabled);
            var mainStreamFormatColumnIndex = cursor.GetColumnIndex(ColumnMainStreamFormat);
            var mainStreamRotationModeColumnIndex = cursor.GetColumnIndex(ColumnMainStreamRotationMode);
            var ptzOnColumnIndex = cursor.GetColumnIndex(ColumnPtzOn);
            var realtimeAllowedColumnIndex = cursor.GetColumnIndex(ColumnRealtimeAllowed);
            var soundOnColumnIndex = cursor.GetColumnIndex(ColumnSoundOn);
            var cameraDisabledColumnIndex = cursor.GetColumnIndex(ColumnDisabled);

            // A fresh cursor sits before the first row, so this move is needed before the first
            // read.
            cursor.MoveToFirst();

            for (int i = 0; i < cursor.Count; i++)
            {
                var cameraIdStr = cursor.GetString(guidColumnIndex);
                var cameraName = cursor.GetString(nameColumnIndex);
                var alternativeStreamFormatStr = cursor.GetString(alternativeStreamFormatColumnIndex);
                var alternativeStreamRotationModeStr = cursor.GetString(alternativeStreamRotationModeColumnIndex);
                var isArchiveAllowed = cursor.GetInt(archiveAllowedColumnIndex) == 1;
                var isArchiveEnabled = cursor.GetInt(archiveEnabledColumnIndex) == 1;
                var mainStreamFormatStr = cursor.GetString(mainStreamFormatColumnIndex);
                var mainStreamRotationModeStr = cursor.GetString(mainStreamRotationModeColumnIndex);
                var isPtzOn = cursor.GetInt(ptzOnColumnIndex) == 1;
                var isRealtimeAllowed = cursor.GetInt(realtimeAllowedColumnIndex) == 1;
                var isSoundOn = cursor.GetInt(soundOnColumnIndex) == 1;
                var isDisabled = cursor.GetInt(cameraDisabledColumnIndex) == 1;

                // Guid.Parse and Enum.Parse throw on text they cannot read, so one bad row makes
                // the whole call throw and return no list.
                var cameraId = Guid.Parse(cameraIdStr);
                var alternativeStreamFormat = (VideoStreamFormat)Enum.Parse(typeof(VideoStreamFormat), alternativeStreamFormatStr);
                var alternativeStreamRotation = (RotationMode) Enum.Parse(typeof(RotationMode), alternativeStreamRotationModeStr);
                var mainStreamFormat = (VideoStreamFormat)Enum.Parse(typeof(VideoStreamFormat), mainStreamFormatStr);
                var mainStreamRotation = (RotationMode) Enum.Parse(typeof(RotationMode), mainStreamRotationModeStr);
                var camera = new Camera(cameraId)
                {
                    Name = cameraName,
                    AlternativeStreamFormat = alternativeStreamFormat,
                    AlternativeStreamRotationMode = alternativeStreamRotation,
                    AllowedArchive = isArchiveAllowed,
                    IsArchivingEnabled = isArchiveEnabled,
                    MainStreamFormat = mainStreamFormat,
                    MainStreamRotationMode = mainStreamRotation,
                    IsSoundOn = isSoundOn,
                    IsPtzOn = isPtzOn,
                    AllowedRealtime = isRealtimeAllowed,
                    IsDisabled = isDisabled
                };

                cameraList.Add(camera);
                // Advancing only while not on the last row keeps the cursor from moving past the
                // end; the loop count bounds the reads.
                if (!cursor.IsLast)
                {
                    cursor.MoveToNext();
                }
            }

            return cameraList;
        }

        /// <summary>
        /// Returns a cursor over pivot rows, not camera rows, for the grid's integer id, or null
        /// when the grid is not found; the caller must handle null and close the returned cursor.
        /// </summary>
        public ICursor GetCamerasAttachedToGrid(SQLiteDatabase db, Guid gridId, Guid serverId)
        {
            ICursor gridCursor = null;

            try
            {
                gridCursor = _gridTable.GetGridCursorById(db, gridId, serverId);
                if (gridCursor.Count == 0)
                {
                    return null;
                }
                var gridIdInDatabase = GetId(gridCursor, GridTable.ColumnId);
                // Only the grid cursor is closed in finally; the query cursor returned here
                // belongs to the caller.
                return db.RawQuery($"select * from {GridsAndCamerasPivotTable.DatabaseName} where {GridsAndCamerasPivotTable.ColumnGridId} = {gridIdInDatabase}", null);
            }
            finally
            {
                gridCursor?.Close();
            }
        }

        /// <summary>
        /// Returns the server's camera rows as an open cursor, or null for an unknown server.
        /// </summary>
        public ICursor GetCamerasAttachedToServerCursor(SQLiteDatabase db, Guid serverId)
        {
            ICursor serverCursor = null;

            try
            {
                serverCursor = _serverTable.GetServerCursorById(db, serverId);
                if (serverCursor.Count == 0)
                {
                    return null;
                }
                var serverIdInDatabase = GetId(serverCursor, ServerTable.ColumnId);
                return db.RawQuery($"select * from {DatabaseName} where {ColumnServerId} = {serverIdInDatabase}", null);
            }
            finally
            {
                serverCursor?.Close();
            }
        }

        /// <summary>
        /// Returns null for an unknown server but a possibly empty cursor for an unknown camera, so
        /// callers have to check both cases.
        /// </summary>
        public ICursor GetCamera(SQLiteDatabase db, Guid serverId, Guid cameraId)
        {
            ICursor serverCursor = null;

            try
            {
                serverCursor = _serverTable.GetServerCursorById(db, serverId);
                if (serverCursor.Count == 0)
                {
                    return null;
                }
                var serverIdInDatabase = GetId(serverCursor, ServerTable.ColumnId);
                return db.RawQuery($"select * from {DatabaseName} where {ColumnServerId} = {serverIdInDatabase} and {ColumnGuid} = \"{cameraId}\"", null);
            }
            finally
            {
                serverCursor?.Close();
            }
        }

        /// <summary>
        /// Removes every camera row of the server by its integer row id.
        /// </summary>
        public void DeleteServerCameras(SQLiteDatabase db, Guid serverId)
        {
            ICursor serverCursor = null;

            try
            {
                serverCursor = _serverTable.GetServerCursorById(db, serverId);
                if (serverCursor.Count == 0)
                {
                    return;
                }

                var serverIdInDatabase = GetId(serverCursor, ServerTable.ColumnId);
                db.Delete(DatabaseName, $"{ColumnServerId} = {serverIdInDatabase}", null);
            }
            finally
            {
                serverCursor?.Close();
            }
        }

        /// <summary>
        /// Removes the pivot rows that link this server to the grid, leaving the camera rows
        /// themselves in place.
        /// </summary>
        public void DeleteGridCameras(SQLiteDatabase db, Guid serverId, UserView grid)
        {
            ICursor serverCursor = null;
            ICursor gridCursor = null;

            try
            {
                serverCursor = _serverTable.GetServerCursorById(db, serverId);
                if (serverCursor.Count == 0)
                {
                    return;
                }

                gridCursor = _gridTable.GetGridCursorById(db, grid.Id, serverId);
                if (gridCursor.Count == 0)
                {
                    return;
                }

                var serverIdInDatabase = GetId(serverCursor, ServerTable.ColumnId);
                var gridIdInDatabase = GetId(gridCursor, ServerTable.ColumnId);
                db.Delete(GridsAndCamerasPivotTable.DatabaseName, $"{ColumnServerId} = {serverIdInDatabase} AND {GridsAndCamerasPivotTable.ColumnGridId} = {gridIdInDatabase}", null);
            }
            finally
            {
                serverCursor?.Close();
                gridCursor?.Close();
            }
        }

        /// <summary>
        /// Returns the stored configuration index, or 0 when the server or camera is missing or any
        /// exception occurs, so a stored 0 and a failed lookup give the same result.
        /// </summary>
        public int GetCameraConfigurationIndex(SQLiteDatabase db, Guid serverId, Guid cameraId)
        {
            ICursor cameraCursor = null;
            try
            {
                cameraCursor = GetCamera(db, serverId, cameraId);
                // Null covers an unknown server, and a count of 0 covers an unknown camera.
                if (cameraCursor != null && cameraCursor.Count > 0)
                {
                    cameraCursor.MoveToFirst();
                    var configurationIndexColumnIndex = cameraCursor.GetColumnIndex(ColumnConfigurationIndex);
                    return cameraCursor.GetInt(configurationIndexColumnIndex);
                }

                return 0;
            }
            catch (Exception ex)
            {
                return 0;
            }
            finally
            {
                cameraCursor?.Close();
            }
        }

        #endregion Public Methods
    }
}

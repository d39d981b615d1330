/*
 * Persists servers in an Android SQLite table and rebuilds them, together with their attached
 * servers, cameras, security-object tree and grids, through companion tables. InsertServer upserts
 * the server row by its guid, replaces its attached-server rows and clears its grid-to-camera
 * pivot rows. It then prunes grid positions whose cameras are gone and writes security objects,
 * cameras and grids. GetServerById reverses this: it reads the row, then the companion tables, and
 * rebuilds the channel tree and grid layouts in memory. The grid, camera and security-object
 * tables are shared through setter-filled fields, so the three setters must be called before
 * either method; the attached-servers table is built in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Database.Sqlite;
using Core.Helpers.ChannelsTree;
using Brirarel.Storage;

namespace Brirarel.Migration
{
    /// <summary>
    /// One row per server. Lookups here go by its guid text, while grid-to-camera pivot rows refer
    /// to the integer _id.
    /// </summary>
    [Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public class ServerTable : SqLiteTable
    {
        /// <summary>
        /// Reads locate columns by these names through GetColumnIndex, so their order in
        /// GetColumnsQuery does not matter when reading.
        /// </summary>
        public static readonly string ColumnId = "_id";
        public static readonly string ColumnGuid = "guid";
        public static readonly string ColumnSenderId = "sender_id";
        public static readonly string ColumnName = "name";
        public static readonly string ColumnUrl = "url";
        public static readonly string ColumnLogin = "login";
        public static readonly string ColumnPassword = "password";
        public static readonly string ColumnIsDemo = "is_demo";

        /// <summary>
        /// These flag columns hold integers, and a stored value counts as true only when it equals
        /// 1.
        /// </summary>
        public static readonly string ColumnUsePushNotifications = "use_push";
        public static readonly string ColumnUseActiveDirectory = "use_ad";
        public static readonly string ColumnUseSsl = "use_ssl";
        public static readonly string ColumnIsVestaDemo = "is_vestademo";
        public static readonly string ColumnCanPtz = "can_ptz";
        public static readonly string ColumnCanReceiveSound = "can_receive_sound";
        public static readonly string ColumnCanGetProfiles = "can_get_profiles";

        /// <summary>
        /// Despite its name, this is the table name used in every statement here.
        /// </summary>
        public static readonly string DatabaseName = "servers";

        /// <summary>
        /// These three stay null until their setters run, and InsertServer and GetServerById
        /// dereference them.
        /// </summary>
        private GridTable _gridTable;
        private CameraTable _cameraTable;
        private SecurityObjectTable _securityObjectTable;
        /// <summary>
        /// Built once per instance with this table passed in; it holds each server's list of
        /// attached servers.
        /// </summary>
        private readonly AttachedServersTable _attachedServersTable;

        public ServerTable() => _attachedServersTable = new AttachedServersTable(this);

        /// <summary>
        /// Returns the parenthesized column-definition list: an autoincrement integer _id, text
        /// columns for identity and credentials, and an integer column for each flag.
        /// </summary>
        public static string GetColumnsQuery() => $"({ColumnId} integer primary key autoincrement, " +
                                                  $"{ColumnGuid} text, " +
                                                  $"{ColumnSenderId} text," +
                                                  $"{ColumnName} text, " +
                                                  $"{ColumnUrl} text, " +
                                                  $"{ColumnLogin} text, " +
                                                  $"{ColumnPassword} text, " +
                                                  $"{ColumnIsDemo} integer, " +
                                                  $"{ColumnIsVestaDemo} integer, " +
                                                  $"{ColumnUseActiveDirectory} integer, " +
                                                  $"{ColumnUsePushNotifications} integer, " +
                                                  $"{ColumnUseSsl} integer, " +
                                                  $"{ColumnCanPtz} integer, " +
                                                  $"{ColumnCanReceiveSound} integer, " +
                                                  $"{ColumnCanGetProfiles} integer)";

        public void SetGridTable(GridTable gridTable) => _gridTable = gridTable;

        public void SetCameraTable(CameraTable cameraTable) => _cameraTable = cameraTable;

        public void SetSecurityObjecttable(SecurityObjectTable securityObjectTable) => _securityObjectTable = securityObjectTable;

        /// <summary>
        /// Matches sender_id when useSenderId is true and guid otherwise; the other Guid argument
        /// is ignored. The value is bound as a parameter in Guid.ToString() form, the same form
        /// CreateContentValues writes to the guid column. The caller receives the cursor before its
        /// first row.
        /// </summary>
        public ICursor GetServerCursorById(SQLiteDatabase db, Guid serverId, Guid senderId = default(Guid), bool useSenderId = false)
        {
            string selectionProperty = useSenderId ? ColumnSenderId : ColumnGuid;
            Guid selectionValue      = useSenderId ? senderId : serverId;
            string query             = $"select * from {DatabaseName} where {selectionProperty} = ?";
            ICursor idCursor         = db.RawQuery(query, new[] { selectionValue.ToString() });
            return idCursor;
        }

        public void InsertServer(SQLiteDatabase db, Manager.Server server, bool shouldRemoveNotExistingCameras = true)
        {
            // FindServ is the server's guid and the key for every companion-table write below.
            Guid serverId                   = server.FindServ;
            ContentValues serverContentValues = CreateContentValues(server, serverId);
            // Looks the row up by guid only, so saving a server whose guid is already stored
            // updates that row instead of adding a second one.
            ICursor serverCursor            = GetServerCursorById(db, serverId, Guid.Empty, false);

            InsertOrUpdateServerContentValues(db, serverCursor, serverContentValues);
            // Attached servers are replaced wholesale: existing rows are removed before the
            // current dictionaries are written.
            InsertAttachedServersInDatabase(db, server);

            List<Manager.Camera> serverChannels          = server.ActiveChannels;
            List<Manager.UserView> gridsListFromServer = server.Views;
            // Runs after the upsert, so even a newly inserted server already has the _id row that
            // DeleteServerGrids needs to find its pivot rows.
            DeleteServerGrids(db, serverId);

            // Prunes the grid layouts held in server.Views in memory; InsertGrid below saves these
            // pruned layouts.
            if (shouldRemoveNotExistingCameras)
            {
                DeleteNotExistingChannelsFromGrids(gridsListFromServer, serverChannels);
            }

            // With no active channels, the stored cameras and security objects are left as they
            // are and only the grids are written.
            if (!serverChannels.Any())
            {
                foreach (Manager.UserView userView in gridsListFromServer)
                {
                    _gridTable.InsertGrid(db, serverId, userView);
                }
            }
            else
            {
                // This server's camera and security-object rows are removed first, so the tree
                // below is written from scratch.
                _cameraTable.DeleteServerCameras(db, serverId);
                _securityObjectTable.DeleteServerSecurityObjects(db, serverId);

                // Security objects and cameras come from one flat node list and are split by the
                // IsSecurityObject flag.
                List<TreeNode<ChannelNodeItem>> serverChannelsTree = GetChannelsTree(server);
                IEnumerable<TreeNode<ChannelNodeItem>> secObjects  = serverChannelsTree.Where(node => node.Item.IsSecurityObject);

                InsertSecurityObjectsInSecurityObjectsTable(db, secObjects, serverId);

                IEnumerable<TreeNode<ChannelNodeItem>> cameras = serverChannelsTree.Where(node => !node.Item.IsSecurityObject);

                // Only cameras that are in ActiveChannels and also appear as camera nodes in the
                // tree are stored.
                InsertCamerasInCamerasTable(db, server, serverId, serverChannels, cameras);

                foreach (Manager.UserView userView in gridsListFromServer)
                {
                    _gridTable.InsertGrid(db, serverId, userView);
                }
            }
        }

        /// <summary>
        /// Removes every server row; the companion tables are not touched here.
        /// </summary>
        public void DeleteServers(SQLiteDatabase db) => db.ExecSQL($"delete from {DatabaseName}");

        /// <summary>
        /// Returns null when no row matches; otherwise rebuilds the whole server from its row and
        /// the companion tables. The grid, camera and security-object tables are all read, so their
        /// setters must have run.
        /// </summary>
        public Manager.Server GetServerById(SQLiteDatabase db, Guid serverId, Guid senderId, bool useSenderId = false)
        {
            ICursor serverCursor = GetServerCursorById(db, serverId, senderId, useSenderId);

            if (serverCursor.Count == 0)
            {
                return null;
            }

            // If several rows match, only the first is used.
            serverCursor.MoveToFirst();
            int urlIndex                       = serverCursor.GetColumnIndex(ColumnUrl);
            int nameIndex                      = serverCursor.GetColumnIndex(ColumnName);
            int loginIndex                     = serverCursor.GetColumnIndex(ColumnLogin);
            int passwordIndex                  = serverCursor.GetColumnIndex(ColumnPassword);
            int guidIndex                      = serverCursor.GetColumnIndex(ColumnGuid);
            int isDemoIndex                   = serverCursor.GetColumnIndex(ColumnIsDemo);
            int usePushNotificationIndex      = serverCursor.GetColumnIndex(ColumnUsePushNotifications);
            int useActiveDirectoryIndex        = serverCursor.GetColumnIndex(ColumnUseActiveDirectory);
            int useSslIndex                    = serverCursor.GetColumnIndex(ColumnUseSsl);
            int senderIdIndex                  = serverCursor.GetColumnIndex(ColumnSenderId);
            int selectionIsVestaDemoIndex      = serverCursor.GetColumnIndex(ColumnIsVestaDemo);
            int selectionCanPtzIndex           = serverCursor.GetColumnIndex(ColumnCanPtz);
            int selectionCanReceiveSoundIndex  = serverCursor.GetColumnIndex(ColumnCanReceiveSound);
            int selectionGetProfileSupportIndex = serverCursor.GetColumnIndex(ColumnCanGetProfiles);

            string serverAddress  = serverCursor.GetString(urlIndex);
            string serverName     = serverCursor.GetString(nameIndex);
            string serverLogin    = serverCursor.GetString(loginIndex);
            string serverPassword = serverCursor.GetString(passwordIndex);
            string strServerId     = serverCursor.GetString(guidIndex);
            int isDemo             = serverCursor.GetInt(isDemoIndex);
            int usePush            = serverCursor.GetInt(usePushNotificationIndex);
            int useActiveDirectory = serverCursor.GetInt(useActiveDirectoryIndex);
            int useSsl             = serverCursor.GetInt(useSslIndex);
            int isVestaDemo        = serverCursor.GetInt(selectionIsVestaDemoIndex);
            int canPtz             = serverCursor.GetInt(selectionCanPtzIndex);
            int canReceiveSound    = serverCursor.GetInt(selectionCanReceiveSoundIndex);
            int canGetProfiles     = serverCursor.GetInt(selectionGetProfileSupportIndex);
            // GetColumnIndex returns -1 for a missing column, and in that case the sender id
            // becomes an empty string.
            string strSenderId     = senderIdIndex > 0 ? serverCursor.GetString(senderIdIndex) : string.Empty;

            // Flags become true only for a stored 1. Views and ActiveChannels start empty and are
            // filled below, and Guid.Parse throws if the stored guid text is malformed.
            Manager.Server serv = new Manager.Server()
            {
                ServerName              = serverName,
                Address                 = serverAddress,
                UserName                = serverLogin,
                Password                = serverPassword,
                FindServ                = Guid.Parse(strServerId),
                SenderId                = strSenderId,
                IsDemo                  = isDemo == 1,
                EnablePushNotification  = usePush == 1,
                UseActiveDirectory      = useActiveDirectory == 1,
                UseSsl                  = useSsl == 1,
                IsVestaDemo             = isVestaDemo == 1,
                CanReceiveSound         = canReceiveSound == 1,
                CanPtz                  = canPtz == 1,
                Views              = new List<Manager.UserView>(),
                ActiveChannels         = new List<Manager.Camera>(),
                Capabilities              = new Common.Util.ServerCapabilities { IsProfilesSupported = canGetProfiles == 1}
            };

            // Each attached server contributes one name entry and one URL entry, both keyed by its
            // id.
            List<AttachedServerInfo> attachedServers = _attachedServersTable.GetAttachedServers(db, serv).ToList();

            foreach (AttachedServerInfo attachedServer in attachedServers)
            {
                Guid id = attachedServer.Id;
                serv.AddNoteToServersNameDict(id, attachedServer.Name);
                serv.AddUrlToServersUrlDict(id, attachedServer.Url);
            }

            // ActiveChannels is replaced with the cameras stored for this server.
            ICursor secCursor = _cameraTable.GetCamerasAttachedToServerCursor(db, serv.FindServ);
            serv.ActiveChannels = _cameraTable.GetCamerasFromCursor(secCursor);

            ICursor secObjCursor = _securityObjectTable.GetServersSecurityObjects(db, serv.FindServ);
            // Each security object starts as a parentless node appended to Tree in cursor order;
            // parents are linked in a later pass.
            if (secObjCursor.Count != 0)
            {
                secObjCursor.MoveToFirst();

                // The loop is bounded by Count and moves on only while not on the last row, so
                // each row is read once.
                for (int i = 0; i < secObjCursor.Count; i++)
                {
                    int guidIndexSecObj = secObjCursor.GetColumnIndex(SecurityObjectTable.ColumnGuid);
                    int nameIndexSecObj = secObjCursor.GetColumnIndex(SecurityObjectTable.ColumnName);

                    // Guid.Parse throws on malformed text, and nothing in this method catches it,
                    // so the exception reaches the caller.
                    Guid secObjId     = Guid.Parse(secObjCursor.GetString(guidIndexSecObj));
                    string secObjName = secObjCursor.GetString(nameIndexSecObj);
                    TreeNode<ChannelNodeItem> secObj = new TreeNode<ChannelNodeItem>(new ChannelNodeItem
                    {
                        Checked         = false,
                        Collapsed       = false,
                        Highlighted     = false,
                        Id              = secObjId,
                        IsSecurityObject = true,
                        Name            = secObjName
                    }, null);
                    serv.Tree.Add(secObj);

                    if (!secObjCursor.IsLast)
                    {
                        secObjCursor.MoveToNext();
                    }
                }
            }

            // The snapshot is taken before any camera node is added, so the later loop visits only
            // the security objects read above.
            List<TreeNode<ChannelNodeItem>> camerasAndObjects = serv.Tree.ToList();

            // With no security objects, every active camera is added flat to Tree, each pointing
            // at a nameless Guid.Empty group node that is not itself added to Tree.
            if (camerasAndObjects.Count == 0)
            {
                TreeNode<ChannelNodeItem> invisibleGroup = new TreeNode<ChannelNodeItem>(new ChannelNodeItem
                {
                    Name             = string.Empty,
                    Id               = Guid.Empty,
                    IsSecurityObject = true,
                    Collapsed        = false
                }, null);

                foreach (Manager.Camera camera in serv.ActiveChannels)
                {
                    // The configuration index comes from the camera table, keyed by the serverId
                    // argument and the camera id.
                    int cameraConfigurationIndex = _cameraTable.GetCameraConfigurationIndex(db, serverId, camera.Id);
                    TreeNode<ChannelNodeItem> cameraNode = new TreeNode<ChannelNodeItem>(
                        new ChannelNodeItem
                        {
                            Id              = camera.Id,
                            Checked         = false,
                            Collapsed       = false,
                            Highlighted     = false,
                            IsSecurityObject = false,
                            Name            = camera.Name,
                            IndexNumber     = cameraConfigurationIndex
                        }, invisibleGroup);
                    serv.Tree.Add(cameraNode);
                }
            }
            else
            {
                // With security objects present, each one is linked to its parent and followed in
                // Tree by its own cameras.
                foreach (TreeNode<ChannelNodeItem> node in camerasAndObjects)
                {
                    Guid childId = node.Item.Id;
                    
                    // If the parent lookup throws, or no node in Tree has the returned id, Find
                    // yields null and the Children access throws. The catch then leaves the node
                    // as a root.
                    try
                    {
                        Guid id = _securityObjectTable.GetParentSecurityObject(db, serv.FindServ, childId);
                        TreeNode<ChannelNodeItem> item = serv.Tree.Find(pk => pk.Item.Id == id);
                        node.Parent = item;
                        item.Children.Add(node);
                    }
                    catch (Exception)
                    {
                        node.Parent = null;
                    }

                    // The cameras stored under this security object become its children.
                    ICursor secObjCamerasCursor = _securityObjectTable.GetSecurityObjectCameras(db, serv.FindServ, childId);

                    if (secObjCamerasCursor.Count != 0)
                    {
                        secObjCamerasCursor.MoveToFirst();

                        for (int i = 0; i < secObjCamerasCursor.Count; i++)
                        {
                            int cameraIndex = secObjCamerasCursor.GetColumnIndex(CameraTable.ColumnGuid);
                            int cameraNameIndex = secObjCamerasCursor.GetColumnIndex(CameraTable.ColumnName);

                            Guid cameraId     = Guid.Parse(secObjCamerasCursor.GetString(cameraIndex));
                            string cameraName = secObjCamerasCursor.GetString(cameraNameIndex);
                            int confIndex      = _cameraTable.GetCameraConfigurationIndex(db, serverId, cameraId);
                            TreeNode<ChannelNodeItem> camNode = new TreeNode<ChannelNodeItem>(new ChannelNodeItem
                            {
                                Checked          = false,
                                Collapsed        = false,
                                Highlighted      = false,
                                Id              = cameraId,
                                IsSecurityObject = false,
                                Name             = cameraName,
                                IndexNumber      = confIndex
                            }, node);
                            node.Children.Add(camNode);

                            // Each camera is inserted right after its security object, so the
                            // cameras end up in reverse cursor order: for cameras A then B, Tree
                            // goes from [obj] to [obj, A] to [obj, B, A].
                            int index = serv.Tree.IndexOf(node);
                            serv.Tree.Insert(index + 1, camNode);

                            if (!secObjCamerasCursor.IsLast)
                            {
                                secObjCamerasCursor.MoveToNext();
                            }
                        }
                    }
                }

                // treeCameras is lazy, so each All check sees Tree as it stands at that moment,
                // including cameras inserted by earlier iterations. A camera id repeated in
                // ActiveChannels is therefore added only once.
                var treeCameras = serv.Tree.Where(node => !node.Item.IsSecurityObject);
                foreach (var camera in serv.ActiveChannels.Where(channel => treeCameras.All(node => node.Item.Id != channel.Id)))
                {
                    int confIndex = _cameraTable.GetCameraConfigurationIndex(db, serverId, camera.Id);
                    TreeNode<ChannelNodeItem> cameraNode = new TreeNode<ChannelNodeItem>(
                        new ChannelNodeItem
                        {
                            Id               = camera.Id,
                            Checked          = false,
                            Collapsed        = false,
                            Highlighted      = false,
                            IsSecurityObject = false,
                            Name             = camera.Name,
                            IndexNumber      = confIndex
                        },
                        null);
                    // Cameras that sit under no security object go to the front of Tree with no
                    // parent, so several of them appear in reverse ActiveChannels order.
                    serv.Tree.Insert(0, cameraNode);
                }
            }
            // Each grid row becomes a UserView whose Dict maps a cell position to a camera id, and
            // grids are appended to Views in cursor order.
            ICursor gridsFromServerCursor = _gridTable.GetGridsAttachedToServer(db, serv.FindServ);
            if (gridsFromServerCursor.Count != 0)
            {
                gridsFromServerCursor.MoveToFirst();

                for (int i = 0; i < gridsFromServerCursor.Count; i++)
                {
                    int nameIndexGrid         = gridsFromServerCursor.GetColumnIndex(GridTable.ColumnName);
                    int guidIndexGrid         = gridsFromServerCursor.GetColumnIndex(GridTable.ColumnGuid);
                    int typeIndex             = gridsFromServerCursor.GetColumnIndex(GridTable.ColumnType);
                    int isServerViewIndex     = gridsFromServerCursor.GetColumnIndex(GridTable.ColumnIsServerView);

                    string nameGrid   = gridsFromServerCursor.GetString(nameIndexGrid);
                    string guidGrid   = gridsFromServerCursor.GetString(guidIndexGrid);
                    string strType     = gridsFromServerCursor.GetString(typeIndex);
                    int isServerViewInt = gridsFromServerCursor.GetInt(isServerViewIndex);

                    // GreedView is parsed from the stored text, and Enum.Parse throws if that text
                    // matches no member of Manager.Greed.
                    Manager.UserView userView = new Manager.UserView()
                    {
                        Dict        = new Dictionary<int, Guid>(),
                        Id          = Guid.Parse(guidGrid),
                        Name        = nameGrid,
                        GreedView   = (Manager.Greed)Enum.Parse(typeof(Manager.Greed), strType),
                        IsServerView = isServerViewInt == 1
                    };

                    // A grid's cameras are looked up by both the grid guid and the server guid.
                    ICursor camerasFromGridCursor = _cameraTable.GetCamerasAttachedToGrid(db, Guid.Parse(guidGrid), serv.FindServ);
                    if (camerasFromGridCursor.Count != 0)
                    {
                        camerasFromGridCursor.MoveToFirst();

                        for (int j = 0; j < camerasFromGridCursor.Count; j++)
                        {
                            int cameraGuidIndex = camerasFromGridCursor.GetColumnIndex(GridsAndCamerasPivotTable.ColumnCameraId);
                            int positionIndex    = camerasFromGridCursor.GetColumnIndex(GridsAndCamerasPivotTable.ColumnPosition);

                            string strId      = camerasFromGridCursor.GetString(cameraGuidIndex);
                            int position       = camerasFromGridCursor.GetInt(positionIndex);
                            Guid id            = Guid.Parse(strId);

                            // If two pivot rows share a position, the first one read wins and
                            // later ones are ignored.
                            if (!userView.Dict.ContainsKey(position))
                            {
                                userView.Dict.Add(position, id);
                            }

                            if (!camerasFromGridCursor.IsLast)
                            {
                                camerasFromGridCursor.MoveToNext();
                            }
                        }
                    }

                    serv.Views.Add(userView);

                    if (!gridsFromServerCursor.IsLast)
                    {
                        gridsFromServerCursor.MoveToNext();
                    }
                }
            }

            return serv;
        }

        /// <summary>
        /// Rebuilds each stored server through GetServerById using its guid. Any exception, such as
        /// a malformed guid or an unknown grid type, is logged and turns the whole result into an
        /// empty list, dropping servers already read.
        /// </summary>
        public List<Manager.Server> GetServers(SQLiteDatabase db)
        {
            try
            {
                List<Manager.Server> servers = new List<Manager.Server>();
                ICursor serversCursor = db.RawQuery("select * from " + DatabaseName, null);

                if (serversCursor.Count == 0)
                {
                    return servers;
                }

                serversCursor.MoveToFirst();
                for (int i = 0; i < serversCursor.Count; i++)
                {
                    int guidIndex   = serversCursor.GetColumnIndex(ColumnGuid);
                    Guid serverGuid = Guid.Parse(serversCursor.GetString(guidIndex));
                    Manager.Server serv  = GetServerById(db, serverGuid, Guid.Empty, false);
                    servers.Add(serv);

                    if (!serversCursor.IsLast)
                    {
                        serversCursor.MoveToNext();
                    }
                }

                return servers;
            }
            catch (Exception ex)
            {
                Manager.AndroidApplicationManager.Log.LogError(ex, "1FDF8332-9985-4CBF-9B6B-CBDFA121E495", "Ошибка при чтении списка серверов из базы данных", false);
                return new List<Manager.Server>();
            }
        }

        /// <summary>
        /// Deletes only the server row matched by its guid text, leaving the companion rows in
        /// place; failures are logged, not rethrown.
        /// </summary>
        public void DeleteServer(SQLiteDatabase db, Guid serverId)
        {
            try
            {
                db.Delete(DatabaseName, $"{ColumnGuid} = ?", new[] { serverId.ToString() });
            }
            catch (Exception ex)
            {
                Manager.AndroidApplicationManager.Log.LogError(ex, "5C22A155-4127-4FFD-B0EA-E45BF0565C11", "Ошибка при удалении сервера из базы данных", false);
            }
        }

        /// <summary>
        /// Pivot rows reference the server by its integer _id rather than its guid, so the server
        /// row is looked up first; if there is no row, there is nothing to delete. The integer id
        /// is written into the where clause instead of being bound.
        /// </summary>
        public void DeleteServerGrids(SQLiteDatabase db, Guid serverId)
        {
            ICursor serversCursor = GetServerCursorById(db, serverId, Guid.Empty);

            if (serversCursor.Count == 0)
            {
                return;
            }

            int id = GetId(serversCursor, ColumnId);
            db.Delete(GridsAndCamerasPivotTable.DatabaseName, $"{GridsAndCamerasPivotTable.ColumnServerId} = {id}", null);
        }

        /// <summary>
        /// Every key in ServersDict must also be in ServersUrlDict, or the indexer throws
        /// KeyNotFoundException. That exception leaves InsertServer after the old attached-server
        /// rows have already been removed.
        /// </summary>
        private void InsertAttachedServersInDatabase(SQLiteDatabase db, Manager.Server server)
        {
            _attachedServersTable.RemoveAttachedServers(db, server.FindServ);

            Dictionary<Guid, string> attachedServersDictName = server.ServersDict;
            Dictionary<Guid, string> attachedServersDictUrl  = server.ServersUrlDict;

            foreach (KeyValuePair<Guid,string> pair in attachedServersDictName)
            {
                Guid id   = pair.Key;
                string name = pair.Value;
                string url  = attachedServersDictUrl[id];

                _attachedServersTable.AddAttachedServer(db, server.FindServ, id, name, url);
            }
        }

        /// <summary>
        /// Builds the full row for an insert or an update. A null or empty SenderId is stored as an
        /// empty string, and unset nullable flags or a missing Capabilities are stored as false.
        /// Booleans are stored as 1 or 0, which GetServerById reads back with == 1.
        /// </summary>
        private ContentValues CreateContentValues(Manager.Server server,Guid serverId)
        {
            ContentValues serverContentValues = new ContentValues();
            serverContentValues.Put(ColumnUrl, server.Address);
            serverContentValues.Put(ColumnGuid, serverId.ToString());
            string senderId = string.IsNullOrEmpty(server.SenderId) ? string.Empty : server.SenderId ;
            serverContentValues.Put(ColumnSenderId, senderId);
            serverContentValues.Put(ColumnLogin, server.UserName);
            serverContentValues.Put(ColumnPassword, server.Password);
            serverContentValues.Put(ColumnName, server.ServerName);
            serverContentValues.Put(ColumnIsDemo, server.IsDemo);
            serverContentValues.Put(ColumnIsVestaDemo, server.IsVestaDemo);
            serverContentValues.Put(ColumnUseActiveDirectory, server.UseActiveDirectory ?? false);
            serverContentValues.Put(ColumnUseSsl, server.UseSsl ?? false);
            serverContentValues.Put(ColumnUsePushNotifications, server.EnablePushNotification ?? false);
            serverContentValues.Put(ColumnCanReceiveSound, server.CanReceiveSound);
            serverContentValues.Put(ColumnCanPtz, server.CanPtz);
            serverContentValues.Put(ColumnCanGetProfiles, server.Capabilities?.IsProfilesSupported ?? false);

            return serverContentValues;
        }

        /// <summary>
        /// When a row already exists, it is updated by its integer _id, so the row keeps the id its
        /// pivot rows refer to. Otherwise a new row is inserted and gets a fresh autoincrement _id.
        /// </summary>
        private void InsertOrUpdateServerContentValues(SQLiteDatabase db, ICursor serverCursor, ContentValues serverContentValues)
        {
            if (serverCursor.Count > 0)
            {
                serverCursor.MoveToFirst();
                int cursorId = GetId(serverCursor, ColumnId);
                db.Update(DatabaseName, serverContentValues, $"{ColumnId} = {cursorId}", null);
            }
            else
            {
                db.Insert(DatabaseName, null, serverContentValues);
            }
        }

        /// <summary>
        /// Uses the flattened tree from SecObjectInfo when it is present; otherwise falls back to
        /// the server's own flat Tree list.
        /// </summary>
        private List<TreeNode<ChannelNodeItem>> GetChannelsTree(Manager.Server server)
        {
            return server.SecObjectInfo?.GetTree().GetAllNodes() ?? server.Tree;
        }

        /// <summary>
        /// A security object with no parent node is stored with Guid.Empty as its parent id.
        /// </summary>
        private void InsertSecurityObjectsInSecurityObjectsTable(SQLiteDatabase db, IEnumerable<TreeNode<ChannelNodeItem>> secObjects, Guid serverId)
        {
            foreach (TreeNode<ChannelNodeItem> secObject in secObjects)
            {
                Guid parentId = secObject.Parent?.Item.Id ?? Guid.Empty;
                _securityObjectTable.InsertSecurityObject(db, serverId, secObject.Item.Id, parentId, secObject.Item.Name);
            }
        }

        /// <summary>
        /// First deletes this server's stored cameras whose ids are missing from cameras. Then it
        /// inserts each camera that also has a node in channels, taking its parent id and
        /// configuration index from that node.
        /// </summary>
        private void InsertCamerasInCamerasTable(SQLiteDatabase db, Manager.Server server, Guid serverId, List<Manager.Camera> cameras, IEnumerable<TreeNode<ChannelNodeItem>> channels)
        {
            ICursor cursor = _cameraTable.GetCamerasAttachedToServerCursor(db, serverId);
            IEnumerable<Manager.Camera> serverCameras  = _cameraTable.GetCamerasFromCursor(cursor);
            foreach (Manager.Camera camera in serverCameras.Where(storedCamera => !cameras.Exists(cam => cam.Id == storedCamera.Id)))
            {
                _cameraTable.DeleteCamera(db, serverId, camera.Id);
            }

            foreach (Manager.Camera camera in cameras)
            {
                // Each camera is saved inside its own try, so a failing insert is logged and the
                // remaining cameras are still processed.
                try
                {
                    // Cameras with no matching node in the tree are skipped rather than stored.
                    if (channels.All(channel => channel.Item.Id != camera.Id))
                    {
                        continue;
                    }
                    
                    TreeNode<ChannelNodeItem> node = channels.First(channel => channel.Item.Id == camera.Id);
                    // A camera node without a parent is stored with Guid.Empty as its parent.
                    Guid parentId                = node.Parent?.Item.Id ?? Guid.Empty;
                    int confIndex                  = node.Item.IndexNumber;

                    _cameraTable.InsertCamera(db, server.FindServ, parentId, camera, confIndex);
                }
                catch(Exception ex)
                {
                    Manager.AndroidApplicationManager.Log.LogError(ex, "7B3E9A41-2C6D-4F8E-A1B5-9D0C3E7F2A64", "Ошибка при сохранении камеры в базу данных", false);
                }
            }
        }

        /// <summary>
        /// Prunes the given UserView objects in place. With no channels, every Dict is emptied.
        /// Otherwise each Dict is replaced by a new one that keeps only positions whose camera id
        /// is among the channels: {0: A, 1: B} with channels [A] becomes {0: A}.
        /// </summary>
        private void DeleteNotExistingChannelsFromGrids(IEnumerable<Manager.UserView> grids, List<Manager.Camera> serverChannels)
        {
            if (!serverChannels.Any())
            {
                foreach (Manager.UserView grid in grids)
                {
                    grid.Dict.Clear();
                }
            }
            else
            {
                foreach (Manager.UserView grid in grids)
                {
                    Dictionary<int, Guid> newDict = grid.Dict.Where(pair => serverChannels.Exists(camera => camera.Id.Equals(pair.Value)))
                        .ToDictionary(pair => pair.Key, pair => pair.Value);

                    grid.Dict = newDict;
                }
            }
        }
    }
}

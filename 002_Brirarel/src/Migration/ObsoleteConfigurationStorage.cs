/*
 * Reads the legacy server list and per-server view layouts from the "Servers" and "Views"
 * SharedPreferences files and turns them into Server and UserView objects. PutServers builds
 * servers from keys suffixed with an index and records each server Guid in ServersId. PutViews
 * takes that list and fills the Views of each matching server, so it must be called after
 * PutServers, with its result. Both methods log Java exceptions instead of throwing them, and
 * reopen the preference files if the fields are null.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Brirarel.Migration
{
    /// <summary>
    /// Хранилище конфигурационной информации между сессиями программы
    /// </summary>
    [Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public class ObsoleteConfigurationStorage
    {
        /// <summary>
        /// These are base names for the attached-server keys. The server index i and the attached
        /// index j are appended as digits, so server 0, entry 2 gives "AttachedServerId02".
        /// </summary>
        private static string AttachedServerNameKey = "AttachedServerName";
        private static string AttachedServerIdKey = "AttachedServerId";
        private static string AttachedServersCountKey = "AttachedServersCount";

        #region Приватные члены
        /// <summary>
        /// Реализатор ISharedPreferences, отвечает за сохранение и загрузку списка серверов
        /// </summary>
        private ISharedPreferences _serversPreferences;
        /// <summary>
        /// Реализатор ISharedPreferences, отвечает за сохранение и загрузку списка конфигураций
        /// </summary>
        private ISharedPreferences _viewsPreferences;
        #endregion

        /// <summary>
        /// PutServers appends the Guid of each server it reads, in file order, and each call
        /// appends another set.
        /// </summary>
        public List<Guid> ServersId = new List<Guid>();

        /// <summary>
        /// Конструктор, выбор файла для ISharedPreferences
        /// </summary>
        public ObsoleteConfigurationStorage()
        {

            // Both files are opened in private mode. PutServers and PutViews reopen them if the
            // fields are null.
            _viewsPreferences = Application.Context.GetSharedPreferences("Views",
                    FileCreationMode.Private);
            _serversPreferences = Application.Context.GetSharedPreferences("Servers",
                FileCreationMode.Private);
        }

        /// <summary>
        /// Загружает список серверов из файла
        /// </summary>
        /// <returns></returns>
        public List<Server> PutServers()
        {
            try
            {
                List<Server> servers = new List<Server>();
                if (_serversPreferences == null)
                {
                    _serversPreferences = Application.Context.GetSharedPreferences("Servers",
                        FileCreationMode.Private);
                }
                // A missing "Count" key means nothing was saved, and an empty list is returned
                // rather than null.
                if (!_serversPreferences.Contains("Count"))
                {
                    return servers;
                }
                var countOfServers = _serversPreferences.GetInt("Count", 0);
                for (int i = 0; i < countOfServers; i++)
                {
                    // Each field of server i is stored under its own key with i appended, such as
                    // "Address0", "User0" and "Password0". Missing string keys read as empty
                    // strings and missing flags as false.
                    var adress = _serversPreferences.GetString("Address" + i.ToString(), string.Empty);
                    var name = _serversPreferences.GetString("User" + i.ToString(), string.Empty);
                    var password = _serversPreferences.GetString("Password" + i.ToString(), string.Empty);
                    var isDemo = _serversPreferences.GetBoolean("isDemo" + i.ToString(), false);
                    var isVestaDemo = _serversPreferences.GetBoolean("isVestaDemo" + i.ToString(), false);
                    var serverName = _serversPreferences.GetString("ServerName" + i.ToString(), string.Empty);
                    var senderId = _serversPreferences.GetString("SenderId" + i.ToString(), string.Empty);
                    var serverGuid = _serversPreferences.GetString("Guid"+i.ToString(), string.Empty);
                    // FindServ is what PutViews later matches saved views against.
                    var findServGuid = new Guid(_serversPreferences.GetString("Guid" + i.ToString(), string.Empty));
                    bool? useDirectory = false;
                    useDirectory = _serversPreferences.GetBoolean("UseActiveDirectory" + i.ToString(), false);
                    // SSL is inferred from the address text alone: any address containing "https"
                    // sets UseSsl.
                    var useSsl = adress.Contains("https") ? true : false;

                    ServersId.Add(findServGuid);

                    // When the demo flag is set, one fixed host literal in the address is replaced
                    // with another before the Server is built.
                    if (isVestaDemo)
                    {
                        adress = adress.Replace("203.0.113.10", "203.0.113.11");
                    }
                    // Получение прикрепленных серверов
                    var attachedServers = new Dictionary<Guid, String>();
                    try
                    {
                        // Attached entries with an empty id are skipped. A missing attached name
                        // falls back to this server's own name.
                        var attachedServersCount = _serversPreferences.GetInt(AttachedServersCountKey, 0);
                        for (int j = 0; j < attachedServersCount; ++j)
                        {
                            var attachedServerIdString = _serversPreferences.GetString(AttachedServerIdKey + i.ToString() + j.ToString(), string.Empty);
                            if (string.IsNullOrEmpty(attachedServerIdString))
                                continue;
                            var attachedServerName = _serversPreferences.GetString(AttachedServerNameKey + i.ToString() + j.ToString(), serverName);
                            var key = Guid.Parse(attachedServerIdString);
                            attachedServers.Add(key, attachedServerName);
                        }
                    } catch (Java.Lang.Exception e)
                    {
                        // After a Java exception while reading attached servers, the error is
                        // logged and the server is still added with the entries gathered so far.
                        AndroidApplicationManager.Log.LogError(e, "128H61F6-BH26-4C48-824A-0F357A054DD5", "Извлечение информации о прикрепленных серверах");
                    }


                    servers.Add(new Server
                    {
                        Address = adress,                       
                        ServerName = serverName,
                        UserName = name,
                        Password = password,
                        FindServ = findServGuid,                     
                        SenderId = senderId,
                        IsDemo = isDemo,
                        UseSsl = useSsl,
                        UseActiveDirectory = useDirectory,
                        IsVestaDemo = isVestaDemo,
                        ServersDict = attachedServers
                    });
                }

                return servers;
            }
            catch (Java.Lang.Exception ex)
            {
                // On a Java exception the partly built list is discarded and a new empty list is
                // returned.
                AndroidApplicationManager.Log.LogError(ex, "499137f4-93d4-4567-83e1-caeb32e02928", " PutServers");
                return new List<Server>();
            }
        }

        /// <summary>
        /// Загружает список конфигураций из файла
        /// </summary>
        /// <param name="servers">Загруженный список серверов</param>
        public void PutViews(List<Server> servers)
        {
            try
            {
                if (_viewsPreferences == null)
                {
                    _viewsPreferences = Application.Context.GetSharedPreferences("Views",
                        FileCreationMode.Private);
                }
                if (_serversPreferences == null)
                {
                    _serversPreferences = Application.Context.GetSharedPreferences("Servers",
                        FileCreationMode.Private);
                }
                // Without "CountServ" no views were saved, and the Views of the servers are left
                // untouched.
                if (!_viewsPreferences.Contains("CountServ"))
                {
                    return;
                }
                var countOfUsersServers = _viewsPreferences.GetInt("CountServ", 0);
                for (int i = 0; i < countOfUsersServers; i++)
                {
                    // Entry i of the views file names a server by Guid. Its view count and view
                    // keys use i as their prefix.
                    var servId = new Guid(_viewsPreferences.GetString("ServerId" + i.ToString(), string.Empty));
                    var viewsServCount = _viewsPreferences.GetInt("CountViews" + i.ToString(), 0);
                    // Holding the shared lock across the clear and the refill keeps any other
                    // holder of LockObj from seeing a half-built Views list.
                    lock (AndroidApplicationManager.LockObj)
                    {                        
                        var userServerOfViews = servers.Find(serv => serv.FindServ == servId);
                        if (userServerOfViews == null)
                        {
                            // Saved views for a server that is not in the list are ignored.
                            continue;
                        }
                        // Existing views are replaced, not merged.
                        userServerOfViews.Views.Clear();
                        for (int j = 0; j < viewsServCount; j++)
                        {
                            var cameraPanels = new Dictionary<int, Guid>();
                            var viewName = _viewsPreferences.GetString("ViewName" + i.ToString() + j.ToString(), string.Empty);

                            var viewId = _viewsPreferences.GetString("ViewId" + i.ToString() + j.ToString(), string.Empty);
                            Guid viewGuid = Guid.NewGuid();
                            // TryParse overwrites viewGuid in both outcomes: with the parsed Guid,
                            // or with Guid.Empty when viewId is missing or malformed.
                            Guid.TryParse(viewId, out viewGuid);
                            // The grid kind is stored as its integer value, and a missing key
                            // reads as 0.
                            var greed = (Greed)_viewsPreferences.GetInt("ViewGreed" + i.ToString() + j.ToString(), 0);
                            // For Greed.List the capacity is int.MaxValue, and the loop below then
                            // stops at the first missing position key.
                            var elements = GetCapacityForGridType(greed);

                            for (int k = 0; k < elements; k++)
                            {
                                if (greed == Greed.List && !_viewsPreferences.Contains("Dict" + i.ToString() + j.ToString() +
                                                                     "Pos" + k.ToString()))
                                    break;
                                // The key encodes server i, view j and cell k; for example,
                                // "Dict01Pos3" is server 0, view 1, cell 3.
                                string key = _viewsPreferences.GetString("Dict" + i.ToString() + j.ToString() +
                                                                     "Pos" + k.ToString(), string.Empty);                   
                                // Empty cells are left out, so the dictionary maps only occupied
                                // positions to camera Guids. A Six grid with only Pos0 and Pos3
                                // set yields the keys 0 and 3.
                                if (!string.IsNullOrEmpty(key))
                                    cameraPanels.Add(k, new Guid(key));
                            }                                                                               
                                                        
                            userServerOfViews.Views.Add(new UserView { Id = viewGuid, Dict = cameraPanels, GreedView = greed, Name = viewName});
                        }                   
                    }                                    
                }
                
            }
            catch (Java.Lang.Exception ex)
            {
                AndroidApplicationManager.Log.LogError(ex, "5460845d-9787-4654-b9f4-2dff1a41de41", "PutViews");
            }
        }

        /// <summary>
        /// Возвращает количество ячеек для сетки выбранных размеров
        /// </summary>
        /// <param name="grid">Размер сетки</param>
        /// <returns>Количество ячеек в сетке</returns>
        private int GetCapacityForGridType(Greed grid)
        {
            // Maps each grid kind to its number of cells, which is the upper bound of the position
            // loop in PutViews.
            switch (grid)
            {
                case Greed.Eight:
                    return 8;
                case Greed.EightCustom:
                    return 8;
                case Greed.One:
                    return 1;
                case Greed.Six:
                    return 6;
                case Greed.SixCustom:
                    return 6;
                case Greed.Four:
                    return 4;
                case Greed.Two:
                    return 2;
                case Greed.Fifteen:
                    return 15;
                case Greed.List:
                    return int.MaxValue;
            }

            // Any kind not listed here gets one cell, so only position 0 is read.
            return 1;
        }
    }
}

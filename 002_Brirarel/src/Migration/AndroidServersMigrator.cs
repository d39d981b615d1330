/*
 * Runs a staged migration of saved server settings in three steps, each guarded by its own integer
 * flag in the default shared preferences, where 0 or a missing key means the step is still due.
 * The first step loads servers and views from ObsoleteConfigurationStorage and tidies them. The
 * second joins them with the servers from the old SQLite database and writes the combined list to
 * the binary file. The third reads that file back and saves each non-demo server through
 * IServersStorage as a SelfManagedServer. The flags share one editor that is committed only at the
 * end, so any exception leaves all three flags unchanged and is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Preferences;
using Core.Helpers;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Settings;
using Core.Helpers.Storage;
using DryIoc;
using Brirarel.Migration;
using Manager;

namespace Brirarel.Migration
{
    public class AndroidServersMigrator : IServersMigrator
    {
        #region Private Fields

        private readonly ILogger _logger;

        #endregion Private Fields

        #region Public Constructors

        public AndroidServersMigrator(ILogger logger)
        {
            _logger = logger;
        }

        #endregion Public Constructors

        #region Public Methods

        public void MigrateServersFromOldFormatIfNeed()
        {
            try
            {
                var context = MainActivity.Instance;
                var sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(context);
                var needMigrateFromPreferences = sharedPreferences.GetInt( migrateFromPreferencesKey, 0) == 0;
                var needMigrateFromDataBase = sharedPreferences.GetInt( migrateFromDataBaseKey, 0) == 0;
                var needMigrateToJson = sharedPreferences.GetInt( migrateToJsonKey, 0) == 0;
                var editor = sharedPreferences.Edit();
                // Stays empty when the first step is already flagged as done, so in that case the
                // second step writes only the database servers.
                var serversFromPreference = new List<Server>();

                if (needMigrateFromPreferences)
                {
                    _logger.LogInfo("start migrate from preferences");
                    var configurationManager = new ObsoleteConfigurationStorage();
                    serversFromPreference = configurationManager.PutServers();
                    configurationManager.PutViews(serversFromPreference);

                    _logger.LogInfo($"migrate from preferences, serversCount = {serversFromPreference.Count}");

                    foreach (var server in serversFromPreference)
                    {
                        _logger.LogInfo($"migrate from preferences, server = {server.Name} : {server.Address}, viewsCount = {server.Views.Count}");
                        foreach (var view in server.Views)
                        {
                            // Only views without an id get a new GUID; views that already have one
                            // keep it.
                            if (view.Id == Guid.Empty)
                            {
                                view.Id = Guid.NewGuid();
                            }
                        }

                        // Demo servers get the localized demo name here, but the third step
                        // removes demo servers from whatever it reads back.
                        if (server.IsDemo || server.IsVestaDemo)
                        {
                            server.ServerName = LocalizationResource.DemoServerName;
                        }
                    }
                    // This only stages the flag in the editor; it becomes persistent at the Commit
                    // below, together with the other flags.
                    editor.PutInt(migrateFromPreferencesKey, 1);
                    _logger.LogInfo("success migrate from preferences");
                }

                if (needMigrateFromDataBase)
                {
                    _logger.LogInfo("start migrate from DataBase");
                    var serversFromDB = ObsoleteSqLiteDatabaseManager.Instance.GetServers(context);
                    // The preference servers are appended after the database servers, and the two
                    // lists are joined as they are, with no matching between them.
                    serversFromDB.AddRange(serversFromPreference);
                    ObsoleteBinarySerialization.Save(serversFromDB);
                    editor.PutInt(migrateFromDataBaseKey, 1);
                    _logger.LogInfo("success migrate from DataBase");
                }

                if (needMigrateToJson)
                {
                    _logger.LogInfo("start migrate to JSON");
                    // Reads the binary file as it stands, whether or not the database step ran in
                    // this call.
                    var servers = ObsoleteBinarySerialization.ReadOldServers();
                    var serversStorage = App.AppContainer.Resolve<IServersStorage>();
                    var settingsManager = new AppSettingsManager();
                    // Read once and compared with the view ids of every server below.
                    var lastViewId = settingsManager.GetSettings().LastShowViewId;

                    _logger.LogInfo($"migrate to JSON, serversCount = {servers.Count}");
                    // Demo servers are removed before conversion, so none of them reaches
                    // IServersStorage.
                    servers.RemoveAll(server => server.IsDemo || server.IsVestaDemo);

                    foreach (var server in servers)
                    {
                        _logger.LogInfo("migrate to JSON, server = " + server.Name + " : " + server.Address + ", " +
                                        $"viewsCount = {server.Views.Count}, id = {server.Id}, user = {server.UserName}," +
                                        $"isDemo = {server.IsDemo}, isSecureConnection = {server.IsSecureConnection}," +
                                        $"isAD = {server.IsActiveDirectoryUser}, isPushActive = {server.IsPushNotificationActive}");

                        var selfManagedServer = new SelfManagedServer
                        {
                            IpAddress = server.IpAddress,
                            ServersStorageId = server.Id,
                            Name = server.Name,
                            User = server.User,
                            Password = server.Password,
                            IsDemoServer = server.IsDemo,
                            IsSecureConnection = server.IsSecureConnection,
                            IsActiveDirectoryUser = server.IsActiveDirectoryUser,
                            IsPushNotificationActive = server.IsPushNotificationActive
                        };

                        foreach (var userView in server.Views)
                        {
                            var gridView = new GridView(userView.Name)
                            {
                                Cameras = userView.Cameras,
                                GridType = userView.GridType,
                                IsServerView = userView.IsServerView,
                                ViewId = userView.ViewId
                            };

                            selfManagedServer.Views.Add(gridView);
                        }

                        // Every server that holds a view with the stored id gets it as LastViewId;
                        // servers without such a view keep the default.
                        if (selfManagedServer.Views.FirstOrDefault(v => v.ViewId == lastViewId) != null)
                        {
                            selfManagedServer.LastViewId = lastViewId;
                            _logger.LogInfo("found lastView in server = " + selfManagedServer.Name);
                        }

                        // Servers are saved one at a time. If a later one throws, the earlier ones
                        // are already saved while no flag is committed, so the next run repeats
                        // every due step and saves them again.
                        serversStorage.SaveServer(selfManagedServer);
                    }

                    editor.PutInt(migrateToJsonKey, 1);
                    _logger.LogInfo("success migrated to JSON");
                }

                // Persists the flags of all steps that finished in this run; a step skipped
                // because its flag was already 1 adds nothing.
                editor.Commit();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller cannot tell whether the
                // migration finished.
                _logger.LogError(ex, "35B885E7-93B6-4350-AA6B-2F089BB5BF3A", "failed migrate servers config");
            }
        }

        #endregion Public Methods

        #region Private Fields

        /// <summary>
        /// The three preference keys; after a step succeeds, its key holds 1.
        /// </summary>
        private static string migrateFromPreferencesKey = "migrated";
        private static string migrateFromDataBaseKey = "migrated_from_database";
        private static string migrateToJsonKey = "migrated_from_json";

        #endregion Private Fields
    }
}

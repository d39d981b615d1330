/*
 * Represents a directly addressed server whose Connect runs a fixed sequence: load the
 * configuration, sync server-side profiles into views, settle the push subscription, attach the
 * smart assistant, and create default views if none exist. Cancellation is checked between the
 * steps, so a cancelled connect can leave earlier steps applied. Host and port are parsed from
 * IpAddress on every read. CloudServer reuses this type for its internal servers and calls only
 * ConnectToServerAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Helpers.Network;
using Core.Helpers.Profiles;
using Core.Helpers.PushNotification;
using Core.Helpers.Util;

namespace Core.Helpers.Storage
{
    public class SelfManagedServer : IServer
    {
        IServerConfig _config = new ServerConfig();
        public SelfManagedServer()
        {
            // Certificate validation override is on by default; copies carry the current value
            // across.
            NeedOverrideCertificateValidation = true;
            Views = new List<GridView>();
        }

        public Guid ServersStorageId { get; set; }
        public bool IsActiveDirectoryUser { get; set; }
        public IServerConfig ServerConfig => _config;
        public string IpAddress { get; set; }
        public string Host => new ServerAddressParams(IpAddress).Ip;
        public string NetworkPort => new ServerAddressParams(IpAddress).Port;
        public string Name { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public bool IsDemoServer { get; set; }
        public ServerType ServerType => ServerType.SelfManaged;
        public bool IsSecureConnection { get; set; }
        public bool IsPushNotificationActive { get; set; }
        public List<GridView> Views { get; }
        public Guid LastViewId { get; set; }
        public bool NeedOverrideCertificateValidation { get; set; }

        public async Task Connect(IConnectionServerManager connectionServerManager, CancellationToken cancellationToken)
        {
            await ConnectToServerAsync(connectionServerManager, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            // Profiles are skipped for demo servers and for servers without profile support,
            // leaving their views as they are.
            if (ServerConfig.EnabledFeatures.IsProfilesSupported && IsDemoServer == false)
                UpdateServerViews(await connectionServerManager.LoadProfilesAsync(this));

            cancellationToken.ThrowIfCancellationRequested();

            // A failed subscribe turns the push preference off. When push is unsupported or
            // disabled, the server is unsubscribed and the preference forced off. So
            // IsPushNotificationActive ends true only after a subscribe that did not fail.
            if (ServerConfig.EnabledFeatures.CanReceivePush && IsPushNotificationActive)
            {
                if (await connectionServerManager.SubscribeServerToPushAsync(this) == PushSubscriptionCommandResult.Fail)
                    IsPushNotificationActive = false;
            }
            else
            {
                await connectionServerManager.UnsubscribeServerToPushAsync(this);
                IsPushNotificationActive = false;
            }

            cancellationToken.ThrowIfCancellationRequested();

            connectionServerManager.AttachSmartAssistant(this);

            // Default views come after the profile sync, so they are built only when neither
            // stored views nor profile views exist.
            if (!Views.Any())
                this.CreateDefaultViews();

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// The copy shares GridView instances through a new list and takes its config from GetCopy.
        /// </summary>
        public IServer GetServerCopy()
        {
            var server = new SelfManagedServer
            {
                ServersStorageId = ServersStorageId,
                IpAddress = IpAddress,
                Name = Name,
                Password = Password,
                User = User,
                IsActiveDirectoryUser = IsActiveDirectoryUser,
                IsSecureConnection = IsSecureConnection,
                IsPushNotificationActive = IsPushNotificationActive,
                LastViewId = LastViewId,
                NeedOverrideCertificateValidation = NeedOverrideCertificateValidation
            };

            server.Views.AddRange(Views);
            server._config = ServerConfig.GetCopy();
            return server;
        }

        public async Task<PushSubscriptionCommandResult> SubscribeToPushAsync(IConnectionServerManager connectionServerManager)
        {
            return await connectionServerManager.SubscribeServerToPushAsync(this);
        }

        public async Task<PushSubscriptionCommandResult> UnsubscribeToPushAsync(IConnectionServerManager connectionServerManager)
        {
            return await connectionServerManager.UnsubscribeServerToPushAsync(this);
        }

        public async Task ConnectToServerAsync(IConnectionServerManager connectionServerManager, CancellationToken cancellationToken)
        {
            await connectionServerManager.ConnectToServerAndLoadConfigAsync(this, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Leaves an equal view untouched. Otherwise it builds a new server view from the profile
        /// and puts it at the old view's index, or appends it when no view has the profile's id.
        /// </summary>
        void UpdateOrCreateServerViewFromProfile(Profiles.Profile profile)
        {
            var gridView = Views.FirstOrDefault(v => v.ViewId == profile.Id);
            if (gridView != null)
            {
                if (gridView.IsEqualsProfile(profile))
                    return;
            }

            var view = new GridView(profile.Name)
            {
                ViewId = profile.Id,
                GridType = profile.ServerGridType.ConvertToGridType(),
                Cameras = profile.Cameras,
                IsServerView = true
            };

            if (gridView != null)
            {
                var index = Views.IndexOf(gridView);
                Views.Remove(gridView);
                Views.Insert(index, view);
            }
            else
            {
                Views.Add(view);
            }
        }

        /// <summary>
        /// Server views whose profile is gone are removed, those still present are refreshed, and
        /// leftover profiles are appended; then slots naming inactive cameras are cleared. Views
        /// not marked IsServerView are never touched. Example: server views A,B with profiles B,C
        /// give A removed, B refreshed in place and C appended.
        /// </summary>
        void UpdateServerViews(IEnumerable<Profiles.Profile> profiles)
        {
            var profilesCopy = profiles.ToList();
            // ToList snapshots the server views so that Views can be changed while iterating.
            Views.Where(prof => prof.IsServerView).ToList().ForEach(view =>
            {
                var profile = profilesCopy.FirstOrDefault(p => p.Id == view.ViewId);
                if (profile == null)
                {
                    Views.Remove(view);
                }
                else
                {
                    UpdateOrCreateServerViewFromProfile(profile);
                    profilesCopy.Remove(profile);
                }
            });

            profilesCopy.ForEach(UpdateOrCreateServerViewFromProfile);

            this.RemoveMissingCamerasFromViews();
        }
    }
}

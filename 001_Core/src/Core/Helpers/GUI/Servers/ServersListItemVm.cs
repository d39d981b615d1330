/*
 * Wraps a stored server record as a list row for the servers UI, taking its display values once in
 * the constructor. Every property is read and written through the base view model's
 * NotifyPropertyGet and NotifyPropertySet helpers. Changing push status through the IsPushEnabled
 * setter also raises IsPushEnabledChanged, while ChangePushStatusWithoutEvent flips the flag
 * without raising it.
 */
namespace Core.Helpers.GUI.Servers
{
    using System;
    using Core.Helpers.Localization;
    using Core.Helpers.Storage;
    using Xamarin.Forms;

    public class ServersListItemVm : BaseViewModel
    {
        public event Action<ServersListItemVm> IsPushEnabledChanged;

        public ServersListItemVm(IServer server)
        {
            this.ServerModel = server;
            Name = server.Name;
            UserName = server.User;
            // Demo servers show the localized demo-access text in place of their real host.
            Host = server.IsDemoServer ? LocalizationResource.DemoAccess : server.Host;
            // Auto-connect starts false for every row, whatever the server record holds.
            IsAutoConnect = false;

            IsCloudServer = server.ServerType == Storage.ServerType.Cloud;
            // Cloud servers show the user name as Host, overriding the host or demo text set
            // above.
            if (IsCloudServer)
            {
                Host = server.User;
            }
        }

        public ImageSource Preview
        {
            get => NotifyPropertyGet(() => Preview);
            set => NotifyPropertySet(() => Preview, value);
        }

        public string Name
        {
            get => NotifyPropertyGet(() => Name);
            set => NotifyPropertySet(() => Name, value);
        }

        public string UserName
        {
            get => NotifyPropertyGet(() => UserName);
            set => NotifyPropertySet(() => UserName, value);
        }

        public bool IsAutoConnect
        {
            get => NotifyPropertyGet(() => IsAutoConnect);
            set => NotifyPropertySet(() => IsAutoConnect, value);
        }

        public bool IsPushEnabled
        {
            get => NotifyPropertyGet(() => IsPushEnabled);
            set
            {
                // This guard means the event fires only on a real change, so assigning the same
                // value twice raises nothing.
                if (IsPushEnabled == value)
                {
                    return;
                }

                NotifyPropertySet(() => IsPushEnabled, value);
                // Handlers receive the item itself, so one handler can serve every row.
                IsPushEnabledChanged?.Invoke(this);
            }
        }

        public bool IsCloudServer
        {
            get => NotifyPropertyGet(() => IsCloudServer);
            set => NotifyPropertySet(() => IsCloudServer, value);
        }

        public string Host
        {
            get => NotifyPropertyGet(() => Host);
            set => NotifyPropertySet(() => Host, value);
        }

        public bool IsActiveServer
        {
            get => NotifyPropertyGet(() => IsActiveServer);
            set => NotifyPropertySet(() => IsActiveServer, value);
        }

        public IServer ServerModel { get; }

        /// <summary>
        /// Bypasses the setter's guard and event, so a true flag becomes false with no
        /// IsPushEnabledChanged call.
        /// </summary>
        public void ChangePushStatusWithoutEvent()
        {
            NotifyPropertySet(() => IsPushEnabled, !IsPushEnabled);
        }
    }
}

/*
 * Lists every non-demo stored server with its push flag and, when the user toggles one, runs the
 * subscribe or unsubscribe call inside a wait dialog. InitializeAsync fills Servers and wires each
 * item's IsPushEnabledChanged event to OnPushEnabledChanged. That handler calls the server model
 * and reports a failed call through OnFailSubscriptionResult. It then saves the server and resends
 * device info to the push service. Exceptions from any of these steps are logged, not rethrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.GUI.Servers;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.PushNotification;
using Core.Helpers.Services;
using Core.Helpers.Storage;
using Prism.Navigation;

namespace Core.Helpers.GUI.Settings
{
    public class PushSettingsVm : BaseViewModel, IInitializeAsync
    {
        private readonly IServersStorage _serversStorage;
        private readonly ILogger _logger;
        private readonly IConnectionServerManager _connectionServerManager;
        private readonly ICustomDialogService _dialogService;
        private readonly IPushNotificationsService _pushNotificationsService;

        public PushSettingsVm(
            IServersStorage serversStorage, 
            ILogger logger, 
            IConnectionServerManager connectionServerManager,
            ICustomDialogService dialogService, 
            IPushNotificationsService pushNotificationsService)
        {
            _serversStorage = serversStorage;
            _logger = logger;
            _connectionServerManager = connectionServerManager;
            _dialogService = dialogService;
            _pushNotificationsService = pushNotificationsService;
            Servers = new ObservableCollection<ServersListItemVm>();
        }
        public ObservableCollection<ServersListItemVm> Servers { get; }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            var datas = _serversStorage.GetAllServers();
            // ToList materializes the storage result before the loop runs.
            foreach (var server in datas.ToList())
            {
                // Demo servers are left out, so their push state cannot be toggled here.
                if(server.IsDemoServer)
                    continue;
                
                var itemVm = new ServersListItemVm(server) {
                    IsPushEnabled = server.IsPushNotificationActive,
                };
                Servers.Add(itemVm);
                // The handler is attached only after IsPushEnabled is seeded from storage, so
                // nothing is listening while the initial value is set.
                itemVm.IsPushEnabledChanged += OnPushEnabledChanged;
            }
        }

        /// <summary>
        /// This is an async void event handler, so the catch below is the only place its exceptions
        /// are handled.
        /// </summary>
        private async void OnPushEnabledChanged(ServersListItemVm item)
        {
            try
            {
                await _dialogService.ShowWaitOperationAsync(
                    async cancellationToken =>
                    {
                        // IsPushEnabled already holds the value the user chose: true means
                        // subscribe, false means unsubscribe.
                        if (item.IsPushEnabled)
                        {
                            
                            if (await item.ServerModel.SubscribeToPushAsync(_connectionServerManager) ==
                                PushSubscriptionCommandResult.Fail)
                            {
                                await OnFailSubscriptionResult(item);
                            }
                            else
                            {
                                item.ServerModel.IsPushNotificationActive = true;
                            }
                        }
                        else
                        {
                            if (await item.ServerModel.UnsubscribeToPushAsync(_connectionServerManager) ==
                                PushSubscriptionCommandResult.Fail)
                            {
                                await OnFailSubscriptionResult(item);
                            }
                            else
                            {
                                item.ServerModel.IsPushNotificationActive = false;
                            }
                        }

                        // The stored flag is copied from the item after either branch; after a
                        // failure, this is whatever the item holds once OnFailSubscriptionResult
                        // has run.
                        item.ServerModel.IsPushNotificationActive = item.IsPushEnabled;
                        // Saving and resending device info also happen after a failed call, so
                        // storage and the push server get the current flag.
                        _serversStorage.SaveServer(item.ServerModel);
                        await _pushNotificationsService.SendDeviceInfoToPushServer();
                    }, false);
            }
            catch (Exception e)
            {
                // The message records the requested flag, the server name and its address.
                _logger.LogError(e, "23010a1d-5555-4bac-b78b-42c48e0e2fb0",
                    $"fail set push subscription status {item.IsPushEnabled} to server {item.Name} ({item.ServerModel.IpAddress})");
            }
        }

        /// <summary>
        /// Runs inside the wait operation, so the error message appears while it is still active;
        /// the item is reset only after the message call completes.
        /// </summary>
        private async Task OnFailSubscriptionResult(ServersListItemVm item)
        {
            await _dialogService.ShowMessageAsync(MessageDialogType.Error, LocalizationResource.FailChangeSubscriptionStatus);
            
            //возвращаем обратно
            item.ChangePushStatusWithoutEvent();
        }
    }
}

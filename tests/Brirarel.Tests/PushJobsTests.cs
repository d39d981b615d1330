extern alias android;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Common.Helpers;
using Core.Helpers;
using Core.Helpers.AppEnvironment;
using Core.Helpers.GUI;
using Core.Helpers.GUI.Agreement;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.GUI.Notifications;
using Core.Helpers.GUI.Settings;
using Core.Helpers.Localization;
using Core.Helpers.Network;
using Core.Helpers.PushNotification;
using Core.Helpers.Settings;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using DryIoc;
using Firebase.Messaging;
using Plugin.CurrentActivity;
using Prism.Common;
using VideoServer;
using Xamarin.Forms;
using View = Xamarin.Forms.View;
using Xunit;
using AndroidApplication = Android.App.Application;
using BrirarelApp = android::Brirarel.BrirarelApp;
using FullscreenActivity = android::Brirarel.Controllers.FullscreenActivity;
using MainActivity = android::Brirarel.MainActivity;
using PushNotificationsReceiverService = android::Brirarel.Notifications.PushNotificationsReceiverService;
using static Brirarel.Tests.HostStart;

namespace Brirarel.Tests
{
    /// <summary>
    /// The push jobs on the app started as the host starts it and connected to the
    /// stand-in video server: alarms handed to the receiver service as FCM would, the
    /// notifications tab, and the push settings.
    /// </summary>
    [Collection(AndroidHostDataFolder.Name)]
    public class PushJobsTests : AppDataFolder
    {
        private static readonly Guid Entrance = new Guid("5a9e8683-2899-4ceb-85ce-7624f13d4635");
        private static readonly Guid Parking = new Guid("c8bd9c95-d06e-4397-9c32-6fdd908cc37d");

        public PushJobsTests() : base("brirarel-pushjobs-")
        {
        }

        // Alarms for the connected server, handed to the receiver service, appear in
        // the notifications tab with the newest on top.
        [Fact]
        public Task AnAlarmAppearsInTheNotificationsTabNewestFirst() => RunAsync(nameof(AlarmInTabAsync));

        public static async Task AlarmInTabAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var serverId = await ConnectAsync(videoServer, true);
            var notifications = await TabViewModelAsync<NotificationsView>();

            var service = new PushNotificationsReceiverService();
            service.OnMessageReceived(Push(serverId, "Motion detected", new DateTime(2026, 3, 14, 9, 0, 0, DateTimeKind.Utc)));
            service.OnMessageReceived(Push(serverId, "Door opened", new DateTime(2026, 3, 14, 10, 0, 0, DateTimeKind.Utc)));

            var shown = await UntilAsync(() =>
            {
                var list = Listed(notifications);
                return list.Count == 2 ? list : null;
            });
            Assert.Equal(new[] { "Door opened", "Motion detected" }, shown.Select(n => n.Message));
            Assert.All(shown, n => Assert.Equal(("Entrance", "Office"), (n.ChannelName, n.SenderName)));
        }

        // An alarm shows its banner; a tap on it starts the fullscreen activity in archive
        // mode at the alarm's time.
        [Fact]
        public Task AnAlarmsBannerOpensItsArchiveInFullscreen() => RunAsync(nameof(AlarmBannerAsync));

        public static async Task AlarmBannerAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var serverId = await ConnectAsync(videoServer, true);
            var sent = new DateTime(2026, 3, 14, 9, 0, 0, DateTimeKind.Utc);
            new PushNotificationsReceiverService().OnMessageReceived(Push(serverId, "Motion detected", sent));

            var manager = (Android.App.NotificationManager)AndroidApplication.Context.GetSystemService(Context.NotificationService);
            var banner = Assert.Single(manager.GetActiveNotifications());
            await OnMainThreadAsync(() => banner.Notification.ContentIntent.Send());

            var fullscreen = await UntilAsync(() => CrossCurrentActivity.Current.Activity as FullscreenActivity);
            Assert.Equal(VideoModeTypes.Archive, fullscreen.CurrentMode);
            Assert.Equal(sent, DateTime.FromBinary(fullscreen.Intent.GetLongExtra(FullscreenActivity.ArchiveTimestampBundleKey, 0)).ToUniversalTime());
        }

        // "Open archive" on an alarm in the notifications tab starts the fullscreen activity
        // in archive mode at the alarm's time, through the monitoring tab.
        [Fact]
        public Task OpeningAnAlarmsArchiveStartsFullscreenAtItsTime() => RunAsync(nameof(OpenArchiveAsync));

        public static async Task OpenArchiveAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var serverId = await ConnectAsync(videoServer, true);
            var notifications = await TabViewModelAsync<NotificationsView>();
            var sent = new DateTime(2026, 3, 14, 9, 0, 0, DateTimeKind.Utc);
            new PushNotificationsReceiverService().OnMessageReceived(Push(serverId, "Motion detected", sent));
            var alarm = await UntilAsync(() => Listed(notifications).SingleOrDefault());

            await OnMainThreadAsync(() => ((System.Windows.Input.ICommand)notifications.GetType().GetProperty("OpenArchiveCommand").GetValue(notifications)).Execute(alarm));

            var fullscreen = await UntilAsync(() => CrossCurrentActivity.Current.Activity as FullscreenActivity);
            Assert.Equal(VideoModeTypes.Archive, fullscreen.CurrentMode);
            Assert.Equal(sent, DateTime.FromBinary(fullscreen.Intent.GetLongExtra(FullscreenActivity.ArchiveTimestampBundleKey, 0)).ToUniversalTime());
        }

        // A time filter set on its page hides the notifications received before its start.
        [Fact]
        public Task ATimeFilterHidesOlderNotifications() => RunAsync(nameof(TimeFilterAsync));

        public static async Task TimeFilterAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var serverId = await ConnectAsync(videoServer, true);
            var notifications = await TabViewModelAsync<NotificationsView>();
            var service = new PushNotificationsReceiverService();
            service.OnMessageReceived(Push(serverId, "Motion detected", new DateTime(2020, 3, 14, 9, 0, 0, DateTimeKind.Utc)));
            service.OnMessageReceived(Push(serverId, "Door opened", DateTime.UtcNow));
            await UntilAsync(() => Listed(notifications).Count == 2 ? notifications : null);

            await ChooseFilterAsync(notifications, LocalizationResource.Time);
            var time = (NotificationFilterTimeVm)(await PageOnScreenAsync(p => p is NotificationFilterTime)).BindingContext;
            await OnMainThreadAsync(() =>
            {
                time.DateTimeStartSelected = true;
                time.DateStart = DateTime.Today.AddDays(-1);
                time.TimeStart = TimeSpan.Zero;
                time.SaveFilterCommand.Execute(null);
            });

            await PageOnScreenAsync(p => p is MainTabbedPage);
            var shown = await UntilAsync(() =>
            {
                var list = Listed(notifications);
                return list.Count == 1 ? list : null;
            });
            Assert.Equal("Door opened", shown[0].Message);
        }

        // A camera unchecked on the camera filter's page hides its notifications.
        [Fact]
        public Task ACameraFilterHidesAnUncheckedCamerasNotifications() => RunAsync(nameof(CameraFilterAsync));

        public static async Task CameraFilterAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var serverId = await ConnectAsync(videoServer, true);
            var notifications = await TabViewModelAsync<NotificationsView>();
            var service = new PushNotificationsReceiverService();
            service.OnMessageReceived(Push(serverId, "Motion detected", DateTime.UtcNow));
            service.OnMessageReceived(Push(serverId, "Car parked", DateTime.UtcNow, Parking));
            await UntilAsync(() => Listed(notifications).Count == 2 ? notifications : null);

            await ChooseFilterAsync(notifications, LocalizationResource.MenuCamerasTitle);
            var tree = (NotificationTreeFilterVm)(await PageOnScreenAsync(p => p is NotificationTreeFilter)).BindingContext;
            await OnMainThreadAsync(() =>
            {
                tree.Items.OfType<NotificationFilterNodeVm>().Single(n => n.Id == Parking).IsChecked = false;
                tree.SaveFilterCommand.Execute(null);
            });

            await PageOnScreenAsync(p => p is MainTabbedPage);
            var shown = await UntilAsync(() =>
            {
                var list = Listed(notifications);
                return list.Count == 1 ? list : null;
            });
            Assert.Equal("Motion detected", shown[0].Message);
        }

        // Push turned on for the connected server subscribes this device on the server,
        // turned off unsubscribes it, and the choice is stored; each time the push service (here
        // the stand-in too) gets the device's token with the servers it takes pushes from.
        [Fact]
        public Task TurningPushOffUnsubscribesTheServer() => RunAsync(nameof(PushOffAsync));

        public static async Task PushOffAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            Environment.SetEnvironmentVariable(BaseEnvironmentService.PushServerAddressVariable, videoServer.Url);
            await ConnectAsync(videoServer, false);
            // The host has no Play services, so no token arrives: the test hands one over as FCM would.
            var token = "fcm-token-" + Guid.NewGuid().ToString("N");
            ((PushTokenProcessor)App.AppContainer.Resolve<IPushTokenProcessor>()).SetPushToken(token);
            var settings = await TabViewModelAsync<SettingsView>();
            await OnMainThreadAsync(() => ((SettingsVm)settings).ShowPushSettingsCommand.Execute(null));
            var push = (PushSettingsVm)(await PageOnScreenAsync(p => p is PushSettingsPage)).BindingContext;
            var item = await UntilAsync(() => push.Servers.SingleOrDefault());
            var serverId = App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer.ServerConfig.ServerId.ToString();

            await OnMainThreadAsync(() => item.IsPushEnabled = true);
            await UntilAsync(() => videoServer.PushSubscriptions.Count == 1 ? push : null);
            await UntilAsync(() => videoServer.DeviceRegistrations.Values.SingleOrDefault(d => d.Token == token && d.Servers.Contains((serverId, "operator"))));
            await OnMainThreadAsync(() => item.IsPushEnabled = false);

            await UntilAsync(() => videoServer.PushSubscriptions.Count == 0 ? push : null);
            await UntilAsync(() => videoServer.DeviceRegistrations.Values.SingleOrDefault(d => d.Token == token && d.Servers.Count == 0));
            await UntilAsync(() => App.AppContainer.Resolve<IServersStorage>().GetAllServers()
                .SingleOrDefault(s => !s.IsDemoServer && !s.IsPushNotificationActive));
        }

        public static async Task FirstStartAsync()
        {
            StartTheApp();
            await PageOnScreenAsync(page => page is MetricaAgreementPage);
        }

        /// <summary>A first start answers the agreement; the job then runs on a later start.</summary>
        private static async Task RunAsync(string job)
        {
            await InNewProcessStateAsync(nameof(FirstStartAsync));
            await InNewProcessStateAsync(job);
        }

        /// <summary>Stores the stand-in as the auto-connect server, starts the app and waits for the main page.</summary>
        private static async Task<Guid> ConnectAsync(VideoServerHost videoServer, bool isPushActive)
        {
            MonitoringJobsTests.StoreServer(videoServer, isPushActive);
            StartTheApp();
            await PageOnScreenAsync(p => p is MainTabbedPage);
            return App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer.ServerConfig.ServerId;
        }

        /// <summary>The data of a video server's alarm push on one of the stand-in's channels (Entrance unless told).</summary>
        private static RemoteMessage Push(Guid serverId, string text, DateTime sent, Guid? channel = null) =>
            new RemoteMessage.Builder("brirarel")
                .AddData("NotificationType", "CctvServer")
                .AddData("ServerId", serverId.ToString())
                .AddData("ChannelId", (channel ?? Entrance).ToString())
                .AddData("ChannelName", channel == Parking ? "Parking" : "Entrance")
                .AddData("MessageText", text)
                .AddData("UserName", "operator")
                .AddData("DateTime", sent.ToBinary().ToString())
                .Build();

        /// <summary>Opens the notifications tab's filter menu and chooses one of its items.</summary>
        private static async Task ChooseFilterAsync(object notificationsVm, string item)
        {
            await OnMainThreadAsync(() => ((System.Windows.Input.ICommand)notificationsVm.GetType().GetProperty("ShowFiltersCommand").GetValue(notificationsVm)).Execute(null));
            var menu = await DialogAsync<MenuDialogView, MenuDialogVm>();
            await OnMainThreadAsync(() => menu.SelectMenuActionCommand.Execute(menu.MenuItems.Single(i => i.Text == item)));
        }

        /// <summary>The list the notifications tab binds (its view model is internal to the app).</summary>
        private static List<NotificationVm> Listed(object notificationsVm) =>
            ((IEnumerable)notificationsVm.GetType().GetProperty("Notifications").GetValue(notificationsVm)).Cast<NotificationVm>().ToList();

        /// <summary>The view model of a tab of the main page, found among its views.</summary>
        private static Task<object> TabViewModelAsync<TView>() where TView : Element => UntilAsync(() =>
        {
            var main = PageUtilities.GetCurrentPage(((App)Application.Current).MainPage);
            return Descendants(main).OfType<TView>().FirstOrDefault()?.BindingContext;
        });

        private static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        private static Task InNewProcessStateAsync(string method) => HostStart.InNewProcessStateAsync(typeof(PushJobsTests), method);
    }
}

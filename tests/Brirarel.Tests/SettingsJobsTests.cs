extern alias android;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Core.Helpers;
using Core.Helpers.AppEnvironment;
using Core.Helpers.Cache;
using Core.Helpers.GUI;
using Core.Helpers.GUI.Agreement;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.GUI.Onboarding;
using Core.Helpers.GUI.Settings;
using Core.Helpers.GUI.Utils;
using Core.Helpers.GUI.VideoMonitoring;
using Core.Helpers.Helpers;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.RatingReview;
using Core.Helpers.Services;
using Core.Helpers.Settings;
using Core.Helpers.YandexMetrica;
using DryIoc;
using Plugin.CurrentActivity;
using Prism.Events;
using Prism.Navigation;
using VideoServer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xunit;
using Activity = Android.App.Activity;
using AndroidApplicationManager = android::Manager.AndroidApplicationManager;
using AndroidFeedbackService = android::Brirarel.Storage.AndroidFeedbackService;
using FullscreenActivity = android::Brirarel.Controllers.FullscreenActivity;
using FeedbackDialogPropertiesProvider = android::Brirarel.Util.RatingReview.FeedbackDialogPropertiesProvider;
using MainActivity = android::Brirarel.MainActivity;
using MotionEvent = Android.Views.MotionEvent;
using MotionEventActions = Android.Views.MotionEventActions;
using MultipictureCell = android::Brirarel.Views.Multipicture.MultipictureCell;
using MultipictureView = android::Brirarel.Views.Multipicture.MultipictureView;
using ObsoleteSqLiteDatabaseManager = android::Brirarel.Migration.ObsoleteSqLiteDatabaseManager;
using RatingReviewInteractor = android::Brirarel.Util.RatingReviewInteractor;
using static Brirarel.Tests.HostStart;

namespace Brirarel.Tests
{
    /// <summary>
    /// The settings, feedback, rating and consent jobs on the app started as its host starts it,
    /// its data in a temporary folder (also the personal folder).
    /// </summary>
    [Collection(AndroidHostDataFolder.Name)]
    public class SettingsJobsTests : IDisposable
    {
        private static readonly string[] Variables = { "BRIRAREL_DATA", "XDG_DOCUMENTS_DIR" };

        private readonly string[] _previous = Array.ConvertAll(Variables, Environment.GetEnvironmentVariable);
        private readonly IContainer _previousContainer = App.AppContainer;
        private readonly Application _previousApplication = Application.Current;
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "brirarel-settings-" + Guid.NewGuid().ToString("N"));

        public SettingsJobsTests()
        {
            Directory.CreateDirectory(_dataFolder);
            foreach (var variable in Variables)
                Environment.SetEnvironmentVariable(variable, _dataFolder);
        }

        public void Dispose()
        {
            // As when the process ends: the app, its container and its database go.
            ObsoleteSqLiteDatabaseManager.Instance.GetDatabase(Android.App.Application.Context)?.Close();
            Permissions.RequestAnswer = PermissionStatus.Denied;
            Application.Current = _previousApplication;
            App.AppContainer = _previousContainer;
            for (var i = 0; i < Variables.Length; i++)
                Environment.SetEnvironmentVariable(Variables[i], _previous[i]);
            if (Directory.Exists(_dataFolder))
                Directory.Delete(_dataFolder, true);
        }

        // The other language picked in the language dialog: the bound texts are refreshed at once
        // in that language, and the choice is kept once the page is left.
        [Fact]
        public async Task PickingALanguageRefreshesTheTextsAndIsKept()
        {
            var container = await StartAppAsync();
            var other = new AppSettingsManager().GetSettings().Language == Language.Ru ? Language.En : Language.Ru;
            var dialogs = new User { Picks = items => items.Single(i => i.Text == EnumExtension.GetLocalizedDescription(other)) };
            var settings = new ApplicationSettingsVm(container.Resolve<IAppSettingsManager>(), dialogs, container.Resolve<ILogger>(),
                container.Resolve<ICacheStorage>(), container.Resolve<IEventAggregator>());
            var text = (Binding)((IMarkupExtension<BindingBase>)new TranslateExtension { Key = "Cancel" }).ProvideValue(null);
            var label = new Label();
            label.SetBinding(Label.TextProperty, text);
            var refreshed = 0;
            ((LocalizationData)text.Source).PropertyChanged += (sender, e) => refreshed++;

            try
            {
                await OnMainThreadAsync(() =>
                {
                    settings.Initialize(new NavigationParameters());
                    settings.SelectLanguageCommand.Execute(null);
                    settings.OnNavigatedFrom(new NavigationParameters());
                });

                Assert.Equal((1, other == Language.Ru ? "ru-RU" : "en-US", "Cancel"), (refreshed, LocalizationResource.Culture.Name, label.Text));
                Assert.Equal(other, new AppSettingsManager().GetSettings().Language);
            }
            finally
            {
                LocalizationManager.Instance.SetLanguage(Language.En);
            }
        }

        // Russian picked on the application settings page (settings tab, Application, Language)
        // puts the page's texts in Russian at once; English picked again puts them back.
        [Fact]
        public async Task ThePageSpeaksTheLanguagePickedInApplicationSettings()
        {
            await HostStart.InNewProcessStateAsync(typeof(MonitoringJobsTests), nameof(MonitoringJobsTests.FirstStartAsync));
            await HostStart.InNewProcessStateAsync(typeof(SettingsJobsTests), nameof(PickLanguagesAsync));
        }

        public static async Task PickLanguagesAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var stored = new AppSettingsManager();
            var appSettings = stored.GetSettings();
            appSettings.Language = Language.En;
            stored.SaveSettings(appSettings);
            var main = await MonitoringJobsTests.ConnectedMainPageAsync(videoServer);
            var settings = (SettingsVm)MonitoringJobsTests.Tab<SettingsView>(main).BindingContext;
            await OnMainThreadAsync(() => settings.ShowApplicationSettingsCommand.Execute(null));
            var page = await PageOnScreenAsync(p => p is ApplicationSettingsPage);
            Assert.Equal("Application", page.Title);

            async Task PickAsync(string language, string title)
            {
                await OnMainThreadAsync(() => ((ApplicationSettingsVm)page.BindingContext).SelectLanguageCommand.Execute(null));
                var dialog = await DialogAsync<RadioButtonDialog, RadioButtonDialogVm>();
                await OnMainThreadAsync(() => dialog.SelectItemCommand.Execute(dialog.SettingsItems.Single(i => i.Text == language)));
                await UntilAsync(() => page.Title == title ? page : null);
            }

            await PickAsync("Русский", "Приложение");
            await PickAsync("English", "Application");
        }

        // "Give feedback" with storage access granted: the logs are zipped and the mail intent
        // to support carries the zip through the file provider, granting the mail app alone to read
        // it; this host has no mail app, which the page then says.
        [Fact]
        public async Task TheFeedbackMailCarriesTheZippedLogs()
        {
            var container = await StartAppAsync();
            // The app's logger as the host makes it, in this start's personal folder.
            var log = new NLogLogger(Path.Combine(_dataFolder, "Logs"));
            var marker = "feedback-" + Guid.NewGuid().ToString("N");
            log.LogError("9c1e5f0a-2b7d-4e3a-8f61-0d4c2a9b7e15", marker);
            Permissions.RequestAnswer = PermissionStatus.Granted;
            var user = new User();
            var feedbackService = new AndroidFeedbackService(log, user, container.Resolve<IEnvironmentService>());
            var feedback = new FeedbackSettingsVm(container.Resolve<IAppSettingsManager>(), container.Resolve<INavigationService>(),
                feedbackService, user, container.Resolve<ILogger>());

            await OnMainThreadAsync(() => feedback.GiveFeedbackCommand.Execute(null));
            await WaitAsync(() => user.Messages.Any(m => m.Type == MessageDialogType.Error));

            var intent = Activity.LastImplicitIntent;
            Assert.Equal(Intent.ActionSendto, intent.Action);
            Assert.StartsWith("mailto:" + Core.Helpers.SharedLogic.Rebranding.SupportEmail + "?subject=", intent.Data.ToString());
            Assert.Equal("content://brirarel.android.fileprovider/external_files/Logs.zip", intent.GetParcelableExtra(Intent.ExtraStream).ToString());
            Assert.Equal(ActivityFlags.GrantReadUriPermission, intent.Flags);
            var zip = Path.Combine(container.Resolve<IEnvironmentService>().AppFolderPath, "Logs.zip");
            using (var archive = ZipFile.OpenRead(zip))
                Assert.Contains(archive.Entries, e => new StreamReader(e.Open()).ReadToEnd().Contains(marker));
            Assert.Equal(LocalizationResource.MailServiceConnectionError, user.Messages.Last().Text);
        }

        // The automatic prompt over the stored state: it waits for five starts, three months after
        // a rating (one after the dialog was closed), a version other than the rated one, and
        // never comes back once the user said so. A prompt held back starts the count again.
        [Fact]
        public async Task TheAutomaticRatingPromptShowsOnlyWhenItsRulesAllow()
        {
            await StartAppAsync();
            var stored = new FeedbackDialogPropertiesProvider(MainActivity.Instance);
            var version = AppInfo.VersionString;

            bool Shows(int starts, string ratedVersion, int daysAgo, bool closed = false, bool never = false)
            {
                stored.SetCountOfAppStart(starts);
                stored.SetLastVersionWithFeedback(ratedVersion);
                stored.SetTimeStampOfLastFeedback(DateTime.UtcNow.AddDays(-daysAgo));
                stored.SetIsLastFeedbackDialogHidden(closed);
                stored.SetDontRequestFeedback(never);
                var view = new AlertView();
                new AutomaticReviewAlertPresenter(stored, version, new RatingReviewInteractor(MainActivity.Instance), AndroidApplicationManager.Log,
                    new YandexMetricaReporter()).ShowReviewAlertControllerIfNeeded(view);
                return view.Shown;
            }

            Assert.Equal(1, stored.GetCountOfAppStart());
            Assert.True(Shows(5, "0", 100));
            Assert.False(Shows(4, "0", 100));
            Assert.False(Shows(5, version, 100));
            Assert.False(Shows(9, "0", 80));
            Assert.Equal(0, stored.GetCountOfAppStart());
            Assert.True(Shows(0, version, 35, closed: true));
            Assert.False(Shows(9, "0", 25, closed: true));
            Assert.False(Shows(9, "0", 100, never: true));
        }

        // The consent page of the first start: the answer is kept and applied to the analytics
        // reporter, accepted then refused again from the settings.
        [Fact]
        public async Task TheConsentAnswerIsKeptAndSwitchesTheAnalytics()
        {
            var container = await StartAppAsync();
            var page = await PageOnScreenAsync(p => p is MetricaAgreementPage);
            var agreement = (MetricaAgreementVm)page.BindingContext;

            await OnMainThreadAsync(() => agreement.AcceptCommand.Execute(null));
            await PageOnScreenAsync(p => p is OnboardingPage);
            Assert.True(new AppSettingsManager().GetSettings().IsYandexMetricaEnabled && YandexMetricaReporter.IsConsentGiven);

            var fromSettings = new MetricaAgreementVm(container.Resolve<INavigationService>(), container.Resolve<IAppSettingsManager>(), container.Resolve<ILogger>());
            await OnMainThreadAsync(() =>
            {
                fromSettings.Initialize(new NavigationParameters { { MetricaAgreementVm.IsNavigatedFromSettingsParamName, true } });
                fromSettings.DenyCommand.Execute(null);
            });
            Assert.False(new AppSettingsManager().GetSettings().IsYandexMetricaEnabled || YandexMetricaReporter.IsConsentGiven);
        }

        // The walkthrough after the consent page with English picked, which has no pictures for
        // this brand: it opens, and Next leaves it on its first slide.
        [Fact]
        public async Task TheWalkthroughOpensInEnglishWithoutItsPictures()
        {
            await StartAppAsync();
            var agreement = (MetricaAgreementVm)(await PageOnScreenAsync(p => p is MetricaAgreementPage)).BindingContext;
            var stored = new AppSettingsManager();
            var appSettings = stored.GetSettings();
            appSettings.Language = Language.En;
            stored.SaveSettings(appSettings);

            await OnMainThreadAsync(() => agreement.AcceptCommand.Execute(null));
            var onboarding = (OnboardingVm)(await PageOnScreenAsync(p => p is OnboardingPage)).BindingContext;
            await OnMainThreadAsync(() => onboarding.ShowNextCommand.Execute(null));

            Assert.Equal((0, false), (onboarding.IndicatorPosition, onboarding.IsLastSlide));
        }

        // A fullscreen fps changed in the video settings (settings tab, Video, then back)
        // is the fps of the live stream the fullscreen player asks the stand-in for, once a
        // camera of the grid is tapped.
        [Fact]
        public async Task AFpsChangedInVideoSettingsIsWhatTheFullscreenPlayerAsksFor()
        {
            await HostStart.InNewProcessStateAsync(typeof(MonitoringJobsTests), nameof(MonitoringJobsTests.FirstStartAsync));
            await HostStart.InNewProcessStateAsync(typeof(SettingsJobsTests), nameof(FullscreenFpsAsync));
        }

        public static async Task FullscreenFpsAsync()
        {
            var requests = new RequestLog();
            await using var videoServer = VideoServerHost.Start(log: requests.Writer);
            var main = await MonitoringJobsTests.ConnectedMainPageAsync(videoServer);
            var settings = (SettingsVm)MonitoringJobsTests.Tab<SettingsView>(main).BindingContext;
            await OnMainThreadAsync(() => settings.ShowVideoSettingsCommand.Execute(null));
            var video = (VideoSettingsVm)(await PageOnScreenAsync(p => p is VideoSettingsPage)).BindingContext;
            await OnMainThreadAsync(() =>
            {
                video.FpsFullscreen = 7;
                Application.Current.MainPage.SendBackButtonPressed();
            });
            await PageOnScreenAsync(p => p is MainTabbedPage);

            var monitoring = (VideoMonitoringVm)MonitoringJobsTests.Tab<VideoMonitoringView>(main).BindingContext;
            MultipictureCell cell = null;
            await WaitAsync(() =>
            {
                OnMainThreadAsync(() => cell = MonitoringJobsTests.Cells(Xamarin.Forms.Platform.Android.Platform.GetRenderer(monitoring.MultipictureView)?.View).FirstOrDefault()).Wait();
                return cell != null;
            });
            var camera = cell.CameraId;
            var before = requests.Text().Length;
            // No touch arrives on the stand-in: the tap goes to the grid's gesture listener.
            await OnMainThreadAsync(() => ((MultipictureView)cell.Parent).OnSingleTapUp(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 1, 1, 0)));

            Activity fullscreen = null;
            await WaitAsync(() => (fullscreen = CrossCurrentActivity.Current.Activity as FullscreenActivity) != null
                && requests.Text().Substring(before).Contains("channelid=" + camera));
            await OnMainThreadAsync(() => fullscreen.Finish());
            var asked = requests.Text().Substring(before).Split('\n').First(r => r.Contains("channelid=" + camera));
            Assert.Contains("&fps=7", asked);
        }

        // Resetting the video settings puts the grid back at the default frame rate: once
        // back on the monitoring tab, the stand-in is asked for the cameras at 4 fps, not the 2 set.
        [Fact]
        public async Task ResettingTheVideoSettingsRestartsTheGridAtTheDefaultFps()
        {
            await HostStart.InNewProcessStateAsync(typeof(MonitoringJobsTests), nameof(MonitoringJobsTests.FirstStartAsync));
            await HostStart.InNewProcessStateAsync(typeof(SettingsJobsTests), nameof(ResetVideoSettingsAsync));
        }

        public static async Task ResetVideoSettingsAsync()
        {
            var requests = new RequestLog();
            await using var videoServer = VideoServerHost.Start(log: requests.Writer);
            var stored = new AppSettingsManager();
            var videoSettings = stored.GetVideoSettings();
            videoSettings.FpsMultipicture = 2;
            stored.SaveVideoSettings(videoSettings);
            var main = await MonitoringJobsTests.ConnectedMainPageAsync(videoServer);
            await WaitAsync(() => requests.Text().Contains("&fps=2"));
            var settings = (SettingsVm)MonitoringJobsTests.Tab<SettingsView>(main).BindingContext;
            await OnMainThreadAsync(() => settings.ShowVideoSettingsCommand.Execute(null));
            var video = (VideoSettingsVm)(await PageOnScreenAsync(p => p is VideoSettingsPage)).BindingContext;

            await OnMainThreadAsync(() => video.ResetSettingsCommand.Execute(null));
            var confirm = await DialogAsync<MessageDialogView, MessageDialogVm>();
            var before = requests.Text().Length;
            await OnMainThreadAsync(() => confirm.YesCommand.Execute(null));
            await OnMainThreadAsync(() => Application.Current.MainPage.SendBackButtonPressed());
            await PageOnScreenAsync(p => p is MainTabbedPage);

            await WaitAsync(() => requests.Text().Substring(before).Contains("&fps=4"));
        }

        /// <summary>
        /// The requests the stand-in writes to its log, one a line, read while it goes on writing
        /// (the synchronized writer locks on itself).
        /// </summary>
        internal sealed class RequestLog
        {
            private readonly StringWriter _log = new StringWriter();

            public RequestLog()
            {
                Writer = TextWriter.Synchronized(_log);
            }

            public TextWriter Writer { get; }

            public string Text()
            {
                lock (Writer)
                    return _log.ToString();
            }
        }

        /// <summary>
        /// As the host starts the app: the Application, then its launcher activity, up to the
        /// first start's consent page.
        /// </summary>
        private async Task<IContainer> StartAppAsync()
        {
            StartTheApp();
            await WaitAsync(() => App.AppContainer != null && App.AppContainer != _previousContainer);
            await PageOnScreenAsync(p => p is MetricaAgreementPage);
            return App.AppContainer;
        }

        private static async Task WaitAsync(Func<bool> done)
        {
            for (var tries = 0; tries < 200 && !done(); tries++)
                await Task.Delay(100);
            Assert.True(done());
        }

        /// <summary>The user answering the app's dialogs: picks an item, reads messages, waits.</summary>
        private sealed class User : ICustomDialogService
        {
            public Func<IEnumerable<RadioButtonItem>, RadioButtonItem> Picks { get; set; }

            public List<(MessageDialogType Type, string Text)> Messages { get; } = new List<(MessageDialogType, string)>();

            public Task<RadioButtonItem> ShowRadioButtonsDialogAsync(IEnumerable<RadioButtonItem> radioItems) => Task.FromResult(Picks(radioItems));

            public Task ShowMessageAsync(MessageDialogType messageType, string message)
            {
                lock (Messages)
                    Messages.Add((messageType, message));
                return Task.CompletedTask;
            }

            public Task ShowWaitOperationAsync(Func<CancellationToken, Task> longOperation, bool isCancellable, Func<Task> completionOperation = null) =>
                longOperation(CancellationToken.None);

            public Task<Core.Helpers.Services.MenuItem> ShowActionSheetDialogAsync(IEnumerable<Core.Helpers.Services.MenuItem> menuItems) => throw new NotSupportedException();

            public Task<bool> ShowConfirmAsync(string message) => throw new NotSupportedException();

            public Task<string> ShowPromptAsync(string title, string initialValue) => throw new NotSupportedException();

            public void ShowToast(string message) => throw new NotSupportedException();
        }

        private sealed class AlertView : IReviewAlertView
        {
            public bool Shown { get; private set; }

            public void Show() => Shown = true;
        }
    }
}

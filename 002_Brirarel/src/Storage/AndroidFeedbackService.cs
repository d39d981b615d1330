/*
 * Implements the feedback service on Android. Sending to support first checks the storage-write
 * permission, and if it is missing, shows an explanation and then asks for it. With the permission
 * granted, it zips the logs into the app folder behind a wait dialog. It then starts an email
 * intent with a localized subject and body and the archive attached. Rating hands off to
 * RatingReviewInteractor on the current activity.
 */
using Android.App;
using Android.Content;
using Core.Helpers;
using Core.Helpers.AppEnvironment;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.GUI.Settings;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Services;
using Core.Helpers.SharedLogic;
using Core.Helpers.Util;
using Manager;
using Brirarel.Util;
using Prism.Events;
using Prism.Navigation;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Brirarel.Storage
{
    internal class AndroidFeedbackService : IFeedbackService
    {
        readonly ILogger _logger;
        readonly ICustomDialogService _dialogService;
        readonly IEnvironmentService _environmentService;

        public AndroidFeedbackService(ILogger logger, ICustomDialogService dialogService, IEnvironmentService environmentService)
        {
            _logger = logger;
            _dialogService = dialogService;
            _environmentService = environmentService;
        }

        public async Task SendEmailToTechnicalSupportAsync()
        {
            var shouldAttachLogs = false;
            var exportedLogsFullFileName = string.Empty;

            var isPermissionGranted = await PermissionsExtensions.IsPermissionGrantedAsync<Permissions.StorageWrite>();

            if (!isPermissionGranted)
            {
                // The explanation comes before the system prompt. A refusal still lets the email
                // go out, just without logs.
                await _dialogService.ShowMessageAsync(MessageDialogType.Information,
                    LocalizationResource.AccessToStorageDescription);

                isPermissionGranted = await PermissionsExtensions.RequestForGrantingAsync<Permissions.StorageWrite>(AndroidApplicationManager.Log);
            }

            if (isPermissionGranted)
            {
                exportedLogsFullFileName = await ExportLogsAsync();

                shouldAttachLogs = true;
            }

            var body = LocalizationResource.GoodMorning + System.Environment.NewLine
                       + LocalizationResource.HelpToSolveProblem;

            // The platform name fills the placeholder in the localized subject template.
            var subject = string.Format(LocalizationResource.EmailTheme, "Android");

            // The intent is disposed once the activity has started. Any result comes back to the
            // main activity under EmailRequestCode.
            using (var emailIntent = new EmailIntent(Rebranding.SupportEmail, subject, body, shouldAttachLogs, exportedLogsFullFileName))
            {
                MainActivity.Instance.StartActivityForResult(emailIntent, (int)AppRequestCode.EmailRequestCode);

                // The event is reported only after the email activity has been started.
                YandexMetricaReporter.ReportEvent("Выбрал отправить email");
            }
        }

        public void RateApp()
        {
            var ratingReviewInteractor = new RatingReviewInteractor(MainActivity.Instance);
            ratingReviewInteractor.ShowRatingReviewControllerIfNeeded(false);
        }

        private async Task<string> ExportLogsAsync()
        {
            // The folder must exist before the archive path inside it can be written.
            _environmentService.CreateAppFilesFolderIfNotExist();

            // The name is fixed, so every export targets the same path in the app folder.
            var exportedLogsFullFileName = Path.Combine(_environmentService.AppFolderPath, "Logs.zip");

            // The wait dialog stays up while the logs are packed. The packing work ignores the
            // cancellation token it is handed.
            await _dialogService.ShowWaitOperationAsync(async cancellationToken =>
            {
                await _logger.PackLogsToZipFileAsync(exportedLogsFullFileName);
            }, false, null);

            return exportedLogsFullFileName;
        }
    }
}

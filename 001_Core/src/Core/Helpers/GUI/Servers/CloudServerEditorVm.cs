/*
 * Backs the screen for adding or editing a cloud account, where the login must be an e-mail
 * address and also serves as the server's name. The base editor calls the overrides here to set
 * the title, fill fields from the server being edited, validate the login and password, decide
 * whether important settings changed, and build the server to save. Every override reads or writes
 * EditingServerCopy and the shared UserName and Password fields, so ComposeServer returns that
 * same copy with the entered values applied.
 */
using Core.Helpers.AppEnvironment;
using Core.Helpers.Cache;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.PushNotification;
using Core.Helpers.Rebranding;
using Core.Helpers.Services;
using Core.Helpers.Settings;
using Core.Helpers.Storage;
using Prism.Navigation;
using System;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Servers
{
    public class CloudServerEditorVm : BaseServerEditorVm
    {
        public CloudServerEditorVm(
            INavigationService navigationService,
            IServersStorage serversStorage,
            ILogger logger,
            IAppSettingsManager appSettingsManager,
            IConnectionServerManager connectionServerManager,
            ICustomDialogService dialogService,
            IEnvironmentService environmentService,
            IPreviewProvider previewProvider,
            IPushNotificationsService pushNotificationsService)
            : base(
                  navigationService,
                  serversStorage,
                  logger,
                  appSettingsManager,
                  connectionServerManager,
                  dialogService,
                  environmentService,
                  previewProvider,
                  pushNotificationsService)
        {
            OpenCloudInfoCommand = new Command(OpenCloudInfoInBrowser);
            // The cloud info link is shown only when the brand is Brirarel; for any other brand it
            // stays disabled.
            CloudInfoIsEnabled = environmentService.BrandInfo.Brand == Brand.Brirarel;
        }

        public ICommand OpenCloudInfoCommand { get; }

        public bool IsInvalidPassword
        {
            get => NotifyPropertyGet(() => IsInvalidPassword);
            set => NotifyPropertySet(() => IsInvalidPassword, value);
        }

        public bool CloudInfoIsEnabled
        {
            get => NotifyPropertyGet(() => CloudInfoIsEnabled);
            set => NotifyPropertySet(() => CloudInfoIsEnabled, value);
        }

        protected override void SetTitle()
        {
            Title = IsForEditing ? LocalizationResource.EditCloudAccount : LocalizationResource.AddCloudAccountTitle;
        }

        protected override void CheckImportantSettingsChanged()
        {
            // A new account always counts as changed, so there is nothing to compare against.
            if (!IsForEditing)
            {
                ImportantSettingsChanged = true;
                return;
            }

            // When editing, only a different login or a retyped password counts; changes to
            // auto-connect alone do not.
            ImportantSettingsChanged = EditingServerCopy.User != UserName || PasswordWasChanged;
        }

        protected override void SetProperties(IServer editingServer, bool isAutoConnect, bool isActiveServer)
        {
            // Adding the first server makes it auto-connect regardless of the passed flag, so the
            // only server is used on start.
            if (!IsForEditing && IsEmptyServersList)
            {
                IsAutoConnectServer = true;
            }
            else
            {
                IsAutoConnectServer = isAutoConnect;
            }
            UserName = editingServer.User;
            IsActiveServer = isActiveServer;
        }

        protected override void ValidateUserName()
        {
            try
            {
                // An empty login is marked invalid and returns at once.
                if (string.IsNullOrWhiteSpace(UserName))
                {
                    IsInvalidUserName = true;
                    return;
                }

                // The MailAddress constructor throws FormatException for a malformed address,
                // which the catch below turns into an invalid login; the parsed object is
                // discarded.
                _ = new MailAddress(UserName);

                string pattern = @"[\s]";
                if (Regex.IsMatch(UserName, pattern))
                {
                    IsInvalidUserName = true;
                    return;
                }

                IsInvalidUserName = false;
            }
            catch (FormatException)
            {
                IsInvalidUserName = true;
            }
        }

        protected override void ValidatePassword()
        {
            // Only an empty password is invalid; any non-empty text, even spaces, passes.
            IsInvalidPassword = Password.Length == 0;
        }

        protected override IServer ComposeServer()
        {
            EditingServerCopy.Name = UserName;
            EditingServerCopy.User = UserName;
            // Editing without retyping keeps the stored password instead of overwriting it with
            // the empty field.
            EditingServerCopy.Password = PasswordWasChanged ? Password : EditingServerCopy.Password;
            return EditingServerCopy;
        }

        /// <summary>
        /// Any failure to open the browser is caught and logged here, so nothing escapes from this
        /// async void handler.
        /// </summary>
        private async void OpenCloudInfoInBrowser()
        {
            try
            {
                // The brand's site is stored without a scheme, so https is prefixed before
                // launching.
                await Launcher.OpenAsync("https://" + EnvironmentService.BrandInfo.AboutCloudWebsite);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "6b68e1ac-41cd-hhyj-b1e4-ec44e782dd8c", "fail go to cloud website in browser", false);
            }
        }
    }
}

/*
 * Backs a form for adding or editing a self-hosted server. Each bound setter stores its value
 * through the base class's NotifyPropertySet, then reruns the matching validation flag and, for
 * connection fields, recomputes ImportantSettingsChanged against EditingServerCopy. SetProperties
 * fills the form from a stored server. ComposeServer writes the form back into that same
 * EditingServerCopy, building the address from scheme, host and port and choosing the password
 * encoding by the Active Directory flag.
 */
using Core.Helpers.AppEnvironment;
using Core.Helpers.Cache;
using Core.Helpers.Logging;
using Core.Helpers.Localization;
using Core.Helpers.Network;
using Core.Helpers.Services;
using Core.Helpers.Settings;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using Prism.Navigation;
using System;
using System.Web;
using Core.Helpers.PushNotification;

namespace Core.Helpers.GUI.Servers
{
    public class SelfManagedServerEditorVm : BaseServerEditorVm
    {
        /// <summary>
        /// These are the ports that IsSecureConnection writes into NetworkPort whenever it is set,
        /// replacing any port the user typed.
        /// </summary>
        private const string DefaultSecureConnectionPort = "18080";
        private const string DefaultPort = "8080";

        public SelfManagedServerEditorVm(INavigationService navigationService, 
            IServersStorage serversStorage, 
            ILogger logger, 
            IAppSettingsManager appSettingsManager,
            IConnectionServerManager connectionServerManager,
            ICustomDialogService dialogService,
            IEnvironmentService environmentService,
            IPreviewProvider previewProvider,
            IPushNotificationsService pushNotificationsService)
            : base(navigationService, serversStorage, logger, appSettingsManager, connectionServerManager, dialogService,
                environmentService, previewProvider, pushNotificationsService)
        {
            
        }

        public string Name
        {
            get => NotifyPropertyGet(() => Name);
            set
            {
                NotifyPropertySet(() => Name, value); 
                ValidateName();
            }
        }

        public bool IsInvalidName
        {
            get => NotifyPropertyGet(() => IsInvalidName);
            set => NotifyPropertySet(() => IsInvalidName, value);
        }

        public bool IsInvalidPort
        {
            get => NotifyPropertyGet(() => IsInvalidPort);
            set => NotifyPropertySet(() => IsInvalidPort, value);
        }

        public string Host
        {
            get => NotifyPropertyGet(() => Host);
            set
            {
                // The value is stored first so the validation and the change check read the new
                // host.
                NotifyPropertySet(() => Host, value);
                ValidateHost();
                CheckImportantSettingsChanged();
            }
        }

        public bool IsInvalidHost
        {
            get => NotifyPropertyGet(() => IsInvalidHost);
            set => NotifyPropertySet(() => IsInvalidHost, value);
        }

        public string InvalidIpAddressOrDomainWarningText
        {
            get => NotifyPropertyGet(() => InvalidIpAddressOrDomainWarningText);
            set => NotifyPropertySet(() => InvalidIpAddressOrDomainWarningText, value);
        }

        public string NetworkPort
        {
            get => NotifyPropertyGet(() => NetworkPort);
            set
            {
                NotifyPropertySet(() => NetworkPort, value);
                ValidatePort();
                CheckImportantSettingsChanged();
            }
        }

        public bool IsSecureConnection
        {
            get => NotifyPropertyGet(() => IsSecureConnection);
            set
            {
                NotifyPropertySet(() => IsSecureConnection, value);
                // Assigning NetworkPort goes through its setter, so the port is revalidated and
                // the change check runs there as well as below. Turning security on gives 18080
                // and turning it off gives 8080.
                NetworkPort = value ? DefaultSecureConnectionPort : DefaultPort;
                CheckImportantSettingsChanged();
            }
        }

        public bool IsActiveDirectoryUser
        {
            get => NotifyPropertyGet(() => IsActiveDirectoryUser);
            set
            {
                NotifyPropertySet(() => IsActiveDirectoryUser, value);
                CheckImportantSettingsChanged();
            }
        }

        /// <summary>
        /// For a new server (IsForEditing false), any change counts as important. When editing, the
        /// flag is reset first and set only if host, port, user, a changed password, the security
        /// flag or the Active Directory flag differs from EditingServerCopy. For example, changing
        /// Host from a.local to b.local sets it, and changing it back clears it.
        /// </summary>
        protected override void CheckImportantSettingsChanged()
        {
            if (!IsForEditing)
            {
                ImportantSettingsChanged = true;
                return;
            }
            
            ImportantSettingsChanged = false;

            if (EditingServerCopy.Host != Host || EditingServerCopy.NetworkPort != NetworkPort)
            {
                ImportantSettingsChanged = true;
                return;
            }

            if (EditingServerCopy.User != UserName || PasswordWasChanged)
            {
                ImportantSettingsChanged = true;
                return;
            }

            if (EditingServerCopy.IsSecureConnection != IsSecureConnection ||
                EditingServerCopy.IsActiveDirectoryUser != IsActiveDirectoryUser)
            {
                ImportantSettingsChanged = true;
            }
        }

        /// <summary>
        /// IsSecureConnection is assigned before NetworkPort because its setter overwrites the port
        /// with a default. Assigning the stored port afterwards keeps it, so a secure server on
        /// 9443 ends with 9443, not 18080.
        /// </summary>
        protected override void SetProperties(IServer editingServer, bool isAutoConnect, bool isActiveServer)
        {
            Name = editingServer.Name;
            Host = editingServer.Host;
            UserName = editingServer.User;
            IsSecureConnection = editingServer.IsSecureConnection;
            NetworkPort = editingServer.NetworkPort;
            IsActiveDirectoryUser = editingServer.IsActiveDirectoryUser;
            IsAutoConnectServer = isAutoConnect;
            IsActiveServer = isActiveServer;
        }

        protected override void ValidateUserName()
        {
            // Only an empty string marks the user name invalid, so a name made of spaces passes,
            // unlike Name and Host.
            IsInvalidUserName = UserName.Length == 0;
        }

        protected override void SetTitle()
        {
            Title = IsForEditing ? LocalizationResource.EditSystem : LocalizationResource.AddSystemTitle;
        }

        protected override IServer ComposeServer()
        {
            string security = IsSecureConnection ? "https://" : "http://";

            EditingServerCopy.Name = Name;
            EditingServerCopy.IpAddress = security + Host + ":" + NetworkPort;
            EditingServerCopy.IsActiveDirectoryUser = IsActiveDirectoryUser;
            EditingServerCopy.IsSecureConnection = IsSecureConnection;
            EditingServerCopy.User = UserName;
            EditingServerCopy.Password = CreatePassword();

            return EditingServerCopy;
        }

        /// <summary>
        /// Base64-encodes the UTF-8 bytes, then URL-encodes the result so characters such as '='
        /// and '+' survive in a URL. For example, 'pa' becomes cGE= and then cGE%3d. Null or empty
        /// input is returned unchanged.
        /// </summary>
        private static string GetBase64Password(string rawPasswordStr)
        {
            if (string.IsNullOrEmpty(rawPasswordStr))
            {
                return rawPasswordStr;
            }

            return HttpUtility.UrlEncode(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(rawPasswordStr)));
        }

        /// <summary>
        /// Null or empty input is returned as is instead of being hashed.
        /// </summary>
        private static string GetMd5Password(string rawPasswordStr)
        {
            return string.IsNullOrEmpty(rawPasswordStr)
                ? rawPasswordStr
                : Md5Hash.GetMd5Hash(rawPasswordStr);
        }

        private void ValidateHost()
        {
            // An empty or whitespace-only host gets the required-field message, while a malformed
            // host gets the address-error message below.
            if (string.IsNullOrWhiteSpace(Host))
            {
                IsInvalidHost = true;
                InvalidIpAddressOrDomainWarningText = LocalizationResource.FieldIsRequired;
                return;
            }

            string regex = "[а-яА-Я£€¥₽₩]";
            // CheckHostName returns Unknown for text that is neither a DNS name nor an IP address.
            // The pattern also rejects hosts containing Cyrillic letters or the listed currency
            // signs, whatever CheckHostName says.
            if (Uri.CheckHostName(Host) == UriHostNameType.Unknown ||
                System.Text.RegularExpressions.Regex.IsMatch(Host, regex))
            {
                IsInvalidHost = true;
                InvalidIpAddressOrDomainWarningText = LocalizationResource.InvalidAddressError;
                return;
            }

            // The warning text is left as it was, so IsInvalidHost alone signals that the host is
            // valid.
            IsInvalidHost = false;
        }

        private void ValidateName()
        {
            IsInvalidName = string.IsNullOrWhiteSpace(Name);
        }

        private void ValidatePort()
        {
            // Only emptiness is checked here, so non-numeric or out-of-range ports pass.
            IsInvalidPort = string.IsNullOrWhiteSpace(NetworkPort);
        }

        private string CreatePassword()
        {
            // An untouched password keeps the value already stored on EditingServerCopy, so a
            // stored encoded password is not encoded again.
            if (!PasswordWasChanged)
            {
                return EditingServerCopy.Password;
            }

            string original = Password;

            // Accounts without Active Directory get an MD5 hash, while Active Directory accounts
            // get the reversible URL-encoded Base64 form.
            if (!IsActiveDirectoryUser)
            {
                return GetMd5Password(original);
            }

            return GetBase64Password(original);
        }
    }
}

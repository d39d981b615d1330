/*
 * Holds one server's connection settings, credentials, channel list, user views and capability
 * flags in binary-serializable form. Fields marked OptionalField may be missing from older
 * serialized data, and NonSerialized fields are not stored, so after loading both come back as
 * defaults. Wrapper properties expose the public fields under other names, and the capability
 * checks read the Capabilities value assigned from outside. GetHttpAddress joins the host part of
 * Address with the port stored for this server in ServersUrlDict when SSL is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Core.Helpers;
using Core.Helpers.ChannelsTree;
using Core.Helpers.Network;
using Core.Helpers.Profiles;
using Brirarel;
using Resolution = Core.Helpers.Storage.Resolution;

namespace Manager
{
    /// <summary>
    /// Binary serialization stores fields rather than properties, so the field names are what saved
    /// data maps back to.
    /// </summary>
    [Serializable]
    [Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public class Server
    {
        private const int DefaultViewsCount = 3;

        /// <summary>
        /// Filled through AddActiveChannel, which skips disabled cameras, and exposed read-only as
        /// Cameras.
        /// </summary>
        public List<Camera> ActiveChannels = new List<Camera>();
        public string Address;
        public bool CanGetTranscodedVideoFromMobileServer;

        public bool CanPtz;
        public bool CanReceiveSound;

        /// <summary>
        /// Not stored, so after deserialization it holds its default until it is assigned again
        /// through Capabilities.
        /// </summary>
        [NonSerialized]
        private Common.Util.ServerCapabilities _capabilities;

        /// <summary>
        /// OptionalField lets data saved without this field still load, leaving it false.
        /// </summary>
        [OptionalField]
        public bool CanRunUserScenarios;

        /// <summary>
        /// Loads as Guid.Empty from data saved without it.
        /// </summary>
        [OptionalField]
        private Guid _configId;

        /// <summary>
        /// Loads as null from older data, and IsPushNotificationActive reads null as false.
        /// </summary>
        [OptionalField]
        public bool? EnablePushNotification;

        public Guid FindServ;
        public string Error = string.Empty;

        /// <summary>
        /// Default resolutions are 1280x720, 240x180 and 120x90, from high to low.
        /// </summary>
        public Resolution HighResolution = new Resolution(1280, 720);
        public Resolution LowResolution = new Resolution(120, 90);
        public Resolution MiddleResolution = new Resolution(240, 180);
        public bool IsActive;
        public bool IsDemo;
        [OptionalField] private bool _isAnyFacesModuleEnabled;

        [OptionalField] private bool _isCloudServer;

        public bool IsOldVersion;
        public bool IsVestaDemo;

        public string Password;

        [Obsolete]
        public string PasswordNotHesh;

        /// <summary>
        /// Backing field for ServersAddressDict, whose getter recreates it when it is null.
        /// </summary>
        private Dictionary<Guid, string> _serversArrdessDict = new Dictionary<Guid, string>();
        private Dictionary<Guid, string> _serversUrlDict = new Dictionary<Guid, string>();

        /// <summary>
        /// Not stored, yet GetChannelsTree reads it, so it must be assigned after loading before
        /// the tree is requested.
        /// </summary>
        [NonSerialized]
        public XmlSecObjectInfo SecObjectInfo;

        public string SenderId;

        public string SenderName;

        public string ServerName;

        [Obsolete]
        public string ServerVersion;

        /// <summary>
        /// Maps server ids to names, and AddNoteToServersNameDict overwrites an existing entry.
        /// </summary>
        public Dictionary<Guid, string> ServersDict = new Dictionary<Guid, string>();

        public ServerStat Stat;

        /// <summary>
        /// Not stored, and binary deserialization does not run field initializers, so it can be
        /// null after loading.
        /// </summary>
        [NonSerialized]
        public List<TreeNode<ChannelNodeItem>> Tree = new List<TreeNode<ChannelNodeItem>>();

        public List<UserView> Views = new List<UserView>();

        [OptionalField]
        public bool? UseActiveDirectory;

        public string UserName;

        [OptionalField]
        public bool? UseSsl;

        [OptionalField]
        public bool? WasUserNotifiedAboutPush;

        /// <summary>
        /// Set only through SetVerserVersion.
        /// </summary>
        public Version VersionOfServer { get; private set; }

        /// <summary>
        /// Известные возможности сервера
        /// </summary>
        public Common.Util.ServerCapabilities Capabilities
        {
            get => _capabilities;
            set => _capabilities = value;
        }

        /// <summary>
        /// Идентификатор конфигурации сервера
        /// </summary>
        public Guid ConfigId
        {
            get => _configId;
            set => _configId = value;
        }

        /// <summary>
        /// Идентификатор сервера
        /// </summary>
        public Guid ServerId => Guid.TryParse(SenderId, out var guid) ? guid : Guid.Empty;

        /// <summary>
        /// Словарь идентификаторов серверов и адресов. 
        /// </summary>
        public Dictionary<Guid, string> ServersAddressDict => _serversArrdessDict ?? (_serversArrdessDict = new Dictionary<Guid, string>());

        /// <summary>
        /// Словарь идентификаторов серверов и сетевых адресов.
        /// </summary>
        public Dictionary<Guid, string> ServersUrlDict => _serversUrlDict ?? (_serversUrlDict = new Dictionary<Guid, string>());

        /// <summary>
        /// Returns FindServ directly, unlike ServerId, which parses SenderId.
        /// </summary>
        public Guid Id => FindServ;

        public bool IsActiveDirectoryUser
        {
            // A null UseActiveDirectory, meaning it was never set, reads as false.
            get => UseActiveDirectory.GetValueOrDefault(false);
            set => UseActiveDirectory = value;
        }

        public string IpAddress
        {
            get => Address;
            set => Address = value;
        }

        /// <summary>
        /// Доступен ли смарт-ассистент у сервера
        /// </summary>
        public bool SmartAssistantAvailable => _capabilities.IsSmartAssistantSupported;

        /// <summary>
        /// Parses IpAddress anew on every read; NetworkPort does the same for the port part.
        /// </summary>
        public string Host => new ServerAddressParams(IpAddress).Ip;

        public string NetworkPort => new ServerAddressParams(IpAddress).Port;

        public string Name
        {
            get => ServerName;
            set => ServerName = value;
        }

        public string User
        {
            get => UserName;
            set => UserName = value;
        }

        public string Pass
        {
            get => Password;
            set => Password = value;
        }

        public bool IsDemoServer
        {
            // Reads true if either demo flag is set but writes only IsDemo, so setting false still
            // reads true while IsVestaDemo is set.
            get => IsDemo || IsVestaDemo;
            set => IsDemo = value;
        }

        public bool IsCloudServer
        {
            get => _isCloudServer;
            set => _isCloudServer = value;
        }

        public bool IsSecureConnection
        {
            // A null UseSsl reads as false, and GetHttpAddress tests the same field.
            get => UseSsl.GetValueOrDefault();
            set => UseSsl = value;
        }

        public bool IsPushNotificationActive
        {
            get => EnablePushNotification.GetValueOrDefault(false);
            set => EnablePushNotification = value;
        }

        public bool IsAnyFacesModuleEnabled
        {
            get => _isAnyFacesModuleEnabled;
            set => _isAnyFacesModuleEnabled = value;
        }

        public IEnumerable<Camera> Cameras => ActiveChannels;

        public IEnumerable<UserView> ViewsList
        {
            get => Views;
            // OfType drops null items and copies the rest into a new list; a null value sets Views
            // to null.
            set => Views = value?.OfType<UserView>().ToList();
        }

        public TreeNode<ChannelNodeItem> GetChannelsTree()
        {
            // Requires SecObjectInfo to be assigned, since it is not stored with the object.
            return SecObjectInfo.GetTree();
        }

        /// <summary>
        /// Добавление названия сервера в словарь с идентификаторами
        /// </summary>
        /// <param name="serverId">Идентификатор сервера</param>
        /// <param name="serverName">Название сервера, в котором располагается канал</param>
        /// 
        public void AddNoteToServersNameDict(Guid serverId, string serverName)
        {
            // Indexer assignment adds or overwrites, so a repeated id keeps the last name.
            ServersDict[serverId] = serverName;
        }

        /// <summary>
        /// Добавление в словарь сетевого адреса сервера
        /// </summary>
        /// <param name="serverId">Идентификатор сервера</param>
        /// <param name="url">Сетевой адрес сервера</param>
        /// 
        public void AddNoteToServersArrdessDict(Guid serverId, string url)
        {
            // Dictionary.Add throws ArgumentException when serverId is already present, whereas
            // the name and url methods overwrite.
            _serversArrdessDict.Add(serverId, url);
        }

        /// <summary>
        /// Добавление в словарь сетевого адреса сервера
        /// </summary>
        /// <param name="serverId">Идентификатор сервера</param>
        /// <param name="url">Сетевой адрес сервера</param>
        /// 
        public void AddUrlToServersUrlDict(Guid serverId, string url)
        {
            // Overwrites any earlier url for the id; GetHttpAddress looks these entries up by
            // ServerId.
            _serversUrlDict[serverId] = url;
        }

        /// <summary>
        /// Добавляет версию сервера
        /// </summary>
        /// <param name="ver"> Значение переменной типа Version, используется для контроля версии сервера </param>
        public void SetVerserVersion(Version ver)
        {
            VersionOfServer = ver;
        }

        public bool IsServerSupportPushNotification()
        {
            // These capability checks read Capabilities, which is not stored and so must be set
            // again after loading.
            return Capabilities.IsMobilePushSupported;
        }

        public bool IsServerSupportPtz()
        {
            return Capabilities.IsPtzSupported;
        }

        public bool IsSupportHls()
        {
            // HLS support is reported from the H264 capability flag.
            return Capabilities.IsH264Supported;
        }

        public bool IsServerSupportArchive()
        {
            return Capabilities.IsArchiveSupported;
        }

        public void AddActiveChannel(Camera camera)
        {
            // Disabled cameras are skipped, and an existing entry is not checked for, so the same
            // camera can be added twice.
            if (camera.IsEnabled)
                ActiveChannels.Add(camera);
        }

        public void ClearServerSettings()
        {
            // Clears the channel list, the three server dictionaries and the error text; the
            // address, credentials, views and flags stay as they are.
            ActiveChannels.Clear();

            ServersDict.Clear();
            ServersAddressDict.Clear();
            ServersUrlDict.Clear();

            Error = string.Empty;
        }

        /// <summary>
        /// Добавляет значение "http://" в сетевой адрес сервера для подключения по https к прямому доступу
        /// </summary>
        /// <returns> Значение addressHttp сетевого адреса из Adderss. Из-за поддержки старых версий сервера </returns>
        public string GetHttpAddress()
        {
            // Without SSL, including when UseSsl is null, the stored address is returned
            // unchanged.
            if (UseSsl.GetValueOrDefault(false))
            {
                var url = "";
                // ServerId falls back to Guid.Empty when SenderId is null or not a GUID, so the
                // plain address is returned.
                var senderId = ServerId;
                // Only a url recorded under this server's own id is used.
                if (ServersUrlDict.ContainsKey(senderId))
                    url = ServersUrlDict[senderId];
                else
                    return Address;

                // The host comes from Address and the port from the stored url, each parsed by
                // ServerAddressParams.
                var ap = new ServerAddressParams(Address);
                var ip = ap.Ip;

                var up = new ServerAddressParams(url);
                var uport = up.Port;

                // If either part is empty, the plain Address is returned rather than a partial
                // url.
                if (ip == string.Empty || uport == string.Empty)
                    return Address;

                var addressHttp = $"http://{ip}:{uport}";
                return addressHttp;
            }

            return Address;
        }

        public bool IsForDemoAccess()
        {
            // Same test as the IsDemoServer getter.
            return IsDemo || IsVestaDemo;
        }
    }
}

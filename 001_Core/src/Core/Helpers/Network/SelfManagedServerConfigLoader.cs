/*
 * Connects to a server over HTTP, downloads its XML configuration and fills the server's config
 * object with channels, user rights, mobile stream resolutions, a security object tree and
 * capability flags; it also fetches the server's profiles as JSON.
 * ConnectToServerAndLoadConfigAsync downloads the configex reply and hands it to
 * LoadConfiguration. That method either maps an error text to a ServerConnectionState or runs the
 * parse steps in a fixed order on the shared IServerConfig. Several steps read flags that earlier
 * steps wrote, so that order must be kept. Failures are logged and returned as connection states
 * or an empty list instead of being thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Common.Helpers;
using Core.Common.UserScenarios;
using Core.Helpers.AppEnvironment;
using Core.Helpers.ChannelsTree;
using Core.Helpers.ConnectionParameters;
using Core.Helpers.Logging;
using Core.Helpers.Profiles;
using Core.Helpers.Storage;
using Newtonsoft.Json.Linq;

namespace Core.Helpers.Network
{
    /// <summary>
    /// Holds no per-server state of its own; each call works on the IServer passed in and writes
    /// its results into that server's ServerConfig.
    /// </summary>
    public class SelfManagedServerConfigLoader
    {
        /// <summary>
        /// Used for both the profiles request and the configuration request; after a configuration
        /// request it is also asked whether SSL was used and at which address.
        /// </summary>
        private readonly IHttpClient _httpClient;
        private readonly ILogger _logger;
        /// <summary>
        /// Supplies the session id and device id that BuildRequestUrl puts into the configuration
        /// request.
        /// </summary>
        private readonly IEnvironmentService _environmentService;

        public SelfManagedServerConfigLoader(IHttpClient httpClient, ILogger logger, IEnvironmentService environmentService)
        {
            _httpClient = httpClient;
            _logger = logger;
            _environmentService = environmentService;
        }

        /// <summary>
        /// Builds the getprofiles request with the user type and asks for JSON including grids. Any
        /// array entry that Profile.TryGetValueFromJsonObject rejects is logged and skipped, and
        /// any exception from the request or from JSON parsing yields an empty list.
        /// </summary>
        public async Task<IEnumerable<Profile>> LoadProfilesAsync(IServer server)
        {
            // Servers whose major version is at most 2 and minor version at most 5 are not
            // queried; for example 2.4 returns an empty list at once, while 2.6 goes on to the
            // request.
            if (server.ServerConfig.VersionOfServer.Major <= 2 && server.ServerConfig.VersionOfServer.Minor <= 5)
                return new List<Profile>();

            var connParams = new ServerConnectionParams(server.IpAddress, server.User, server.Password, server.IsActiveDirectoryUser);
            
            try
            {
                var usertype = connParams.GetUserType();
                var url = $"{connParams.Url}/command?type=getprofiles&usertype={usertype}&withgrids=true&responsetype=json";
                // The Active Directory flag passed here comes from comparing the user type string,
                // not from the server's own flag.
                var profilesStr = await _httpClient.GetStringAsync(url, connParams.User, connParams.Password, connParams.GetUserType() == "ActiveDirectory", MimeType.Json);
                // The reply must be a JSON array; an object or invalid text throws and ends in the
                // catch below.
                var profilesJson = JArray.Parse(profilesStr);
                var profilesList = new List<Profile>();

                foreach (var profileJson in profilesJson)
                {
                    if (Profile.TryGetValueFromJsonObject(profileJson, out var profile, out var e))
                    {
                        profilesList.Add(profile);
                    }
                    else
                    {
                        _logger.LogError(e, "B205FA47-0380-43C9-BF1B-A46FDA56E315", "failed to load profile from server");
                    }
                    
                }
                return profilesList;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "0109FA09-DF68-4CCE-9EFF-2582F97B48F7", "Ошибка получения видов с сервера");
                return new List<Profile>();
            }
        }
        
        /// <summary>
        /// Error states are layered: a failed download gives RetreiveConfigurationError, a failed
        /// parse gives ConfigurationUploadError, and any other exception in the outer try gives
        /// UnknownError.
        /// </summary>
        public async Task<ServerConnectionState> ConnectToServerAndLoadConfigAsync(IServer server, CancellationToken cancellationToken)
        {
            var connParams = new ServerConnectionParams(server.IpAddress, server.User, server.Password, server.IsActiveDirectoryUser);

            try
            {
                var url = BuildRequestUrl(connParams, "configex");
                if (server.NeedOverrideCertificateValidation)
                    ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;

                SharedLogic.SharedHttpClient.SetAuthorizationHeader(connParams);
                string configuration;

                try
                {
                    configuration = await _httpClient.GetStringAsync(url, connParams.User, connParams.Password, connParams.UseActiveDirectory, MimeType.NotSpecified);

                    // When the client reports an SSL connection, the server is marked secure and
                    // its address is replaced by the one that connection used, so later requests
                    // go to that address.
                    if (_httpClient.WasConnectedWithSsl)
                    {
                        server.IsSecureConnection = _httpClient.WasConnectedWithSsl;
                        server.IpAddress = _httpClient.SslAddress;
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "8522213f-6e4d-458f-a0ef-5308205fb063", "GetConfiguration");
                    return ServerConnectionState.RetreiveConfigurationError;
                }

                // Cancellation is checked only once, after the download; the
                // OperationCanceledException it throws is caught by the outer handler and reported
                // as UnknownError rather than rethrown.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // Channels are cleared before parsing, so a parse that fails partway leaves
                    // only the channels added before the failure and none from an earlier load.
                    server.ServerConfig.ActiveChannels.Clear();
                    return LoadConfiguration(server, configuration);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "e5a6b808-a293-4e3a-9c43-398a0baa975b", "UploadConfiguration");
                    return ServerConnectionState.ConfigurationUploadError;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "CCADC9B1-1DF5-4E7E-9F4E-430C71F2D387", "UploadConfiguration");
                return ServerConnectionState.UnknownError;
            }
            finally
            {
                if (server.NeedOverrideCertificateValidation)
                    ServicePointManager.ServerCertificateValidationCallback -= ValidateServerCertificate;
            }
        }

        private static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        /// <summary>
        /// A case-insensitive search for the word Configuration anywhere in the text tells a
        /// configuration apart from an error reply; a reply without it never reaches the XML
        /// parser.
        /// </summary>
        private ServerConnectionState LoadConfiguration(IServer s, string configuration)
        {
            if (configuration.IndexOf("Configuration", StringComparison.InvariantCultureIgnoreCase) == -1)
                return GetServerConnectionErrorState(configuration);

            s.ServerConfig.ActiveChannels.Clear();
            var doc = XDocument.Parse(configuration);
            // The namespace prefix is computed once and passed to the parsers that build
            // namespaced element names.
            var xmlns = ParseXmlNamespace(doc);

            // Order matters here: ParseChannelsInfo sets IsAnyFacesModuleEnabled, which
            // ParseUserGroupParams then ANDs with a user right. ParseUserGroupParams also sets
            // CanReceivePush, which ParseMobileServerInfo narrows further.
            ParseConfigId(s.ServerConfig, doc);
            ParseChannelsInfo(doc, xmlns, s);
            ParseUserGroupParams(s.ServerConfig, doc, xmlns);
            // Security objects are read from the raw string with XmlReader, not from the parsed
            // XDocument.
            ParseSecObjects(s.ServerConfig, configuration);

            // Returning here skips ParseConfigurationParams, so ServerId and VersionOfServer are
            // not updated by this call when mobile devices are disabled, although channels and
            // rights have already been written.
            if (!ParseMobileServerInfo(s.ServerConfig, doc, xmlns))
                return ServerConnectionState.MobileDevicesAreNotAllowed;

            ParseConfigurationParams(s.ServerConfig, doc);

            // The capability section is detected by a substring search on the raw text; when it is
            // absent, profiles are reported as unsupported.
            if (configuration.IndexOf("MobileDevicesCapabilities", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                ParseServerCapabilities(s.ServerConfig, doc, xmlns);
            }
            else
            {
                SetServerCapabilitiesByServerVersion(s.ServerConfig);
            }

            // This check runs last, so a user without this right still has the config fields
            // filled, but the connection is reported as NoRightsToConnect.
            if (!ParseCanGetVideo(doc))
                return ServerConnectionState.NoRightsToConnect;

            return ServerConnectionState.Success;
        }
        
        // по строке из  ConfigEx или Configuration
        private ServerConnectionState GetServerConnectionErrorState(string configuration)
        {
            // Each marker is tested in turn and a later match overrides an earlier one; a reply
            // containing both the AccessDenied and UserBlocked markers gives UserBlocked. If no
            // marker is found, the state stays UnknownError.
            var state = ServerConnectionState.UnknownError;

            if (configuration.IndexOf(ConfigExResponseConstants.IncorrectLoginOrPassword, StringComparison.InvariantCultureIgnoreCase) != -1)
                state = ServerConnectionState.AuthenticationError;

            if (configuration.IndexOf(ConfigExResponseConstants.ServerIsNotConfigured, StringComparison.InvariantCultureIgnoreCase) != -1)
                state = ServerConnectionState.ServerNotConfigured;

            if (configuration.IndexOf(ConfigExResponseConstants.UnknownRequest, StringComparison.InvariantCultureIgnoreCase) != -1)
                state = ServerConnectionState.ErrorPort;

            if (configuration.IndexOf(ConfigExResponseConstants.AccessDenied, StringComparison.InvariantCultureIgnoreCase) != -1)
                state = ServerConnectionState.AccessDenied;

            if (configuration.IndexOf(ConfigExResponseConstants.SessionLimitReached, StringComparison.InvariantCultureIgnoreCase) != -1)
                state = ServerConnectionState.SessionLimitExcess;

            if (configuration.IndexOf(ConfigExResponseConstants.SessionBanned, StringComparison.InvariantCultureIgnoreCase) != -1)
                state = ServerConnectionState.SessionTimePeriodBan;

            if (configuration.IndexOf(ConfigExResponseConstants.ConnectionRefused, StringComparison.InvariantCultureIgnoreCase) != -1)
                state = ServerConnectionState.ConnectionRefused;
            
            if (configuration.IndexOf(ConfigExResponseConstants.UserBlocked, StringComparison.InvariantCultureIgnoreCase) != -1)
                state = ServerConnectionState.UserBlocked;

            if (configuration.IndexOf(ConfigExResponseConstants.HttpsNotSupported, StringComparison.InvariantCultureIgnoreCase) != -1)
                state = ServerConnectionState.HttpsNotSupported;
            return state;
        }

        private void ParseConfigId(IServerConfig server, XDocument doc)
        {
            // A missing root Id attribute throws, while an Id that is not a valid Guid leaves
            // ConfigId unchanged.
            var attr = doc?.Root?.Attribute("Id");

            if (attr == null)
                throw new ServerConfigParseException("fail parse config id");

            if (Guid.TryParse(attr.Value, out var configId))
            {
                server.ConfigId = configId;
            }
        }

        private void ParseChannelsInfo(XDocument doc, string xmlns, IServer server)
        {
            if (doc?.Root == null)
            {
                throw new ServerConfigParseException("fail Parse Channels Info, doc = null");
            }

            // The flag is reset here and can become true only through an enabled channel whose
            // IsFaceAnalystEnabled is true and which allows realtime or archive viewing; once it
            // is true, later channels are not checked.
            server.ServerConfig.EnabledFeatures.IsAnyFacesModuleEnabled = false;

            var channelsXmlns = xmlns + "Channels";
            // Every child of any Channels element is treated as a channel; children without an Id
            // or Name attribute are skipped as well.
            foreach (var channel in doc.Root.Descendants(channelsXmlns).Elements())
            {
                // Читать только те каналы которые ПРИВЯЗАНЫ к серверу
                if (channel.Attribute("AttachedToServer") == null) continue;
                if (!(channel.Attribute("Id")?.Value is string channelIdString))
                    continue;
                // An Id that is present but not a valid Guid throws FormatException, which makes
                // the whole load report ConfigurationUploadError.
                var id = new Guid(channelIdString);
                if (!(channel.Attribute("Name")?.Value is string name))
                    continue;

                // A value that fails to parse reads as false.
                bool.TryParse(channel.Attribute("IsDisabled").Value, out var isDisabled);
                bool.TryParse(channel.Attribute("IsSoundOn").Value, out var isSoundOn);
                bool.TryParse(channel.Attribute("AllowedRealtime").Value, out var allowedRealtime);
                bool.TryParse(channel.Attribute("IsArchivingEnabled").Value, out var isArchivingEnabled);
                bool.TryParse(channel.Attribute("AllowedArchive").Value, out var allowedArchive);
                bool.TryParse(channel.Attribute("IsPtzOn").Value, out var isPtzOn);
                if (!server.ServerConfig.EnabledFeatures.IsAnyFacesModuleEnabled && !isDisabled)
                {
                    var faceAnalystEnabledAttribute = channel.Attribute("IsFaceAnalystEnabled");
                    if (faceAnalystEnabledAttribute != null && bool.TryParse(faceAnalystEnabledAttribute.Value, out var faceAnalystEnabled))
                    {
                        var isFacesModulesEnabled = allowedArchive || allowedRealtime;
                        server.ServerConfig.EnabledFeatures.IsAnyFacesModuleEnabled = isFacesModulesEnabled && faceAnalystEnabled;
                    }
                }


                var mainStreamFormat = VideoStreamFormat.NotSelected;
                var alternativeStreamFormat = VideoStreamFormat.NotSelected;
                // The last stream of each kind wins. An unrecognised StreamType becomes
                // NotSelected and is therefore stored as the alternative format, and an
                // unrecognised StreamFormat falls back to MJPEG. Streams missing either attribute
                // are ignored.
                foreach (var stream in channel.Descendants(xmlns + "Streams").Elements())
                {
                    if (stream.Attribute("StreamType") == null) continue;

                    if (!Enum.TryParse(stream.Attribute("StreamType")?.Value, out StreamType streamType))
                        streamType = StreamType.NotSelected;

                    if (stream.Attribute("StreamFormat") == null) continue;

                    if (!Enum.TryParse(stream.Attribute("StreamFormat")?.Value, out VideoStreamFormat videoStreamFormat))
                        videoStreamFormat = VideoStreamFormat.MJPEG;

                    if (streamType == StreamType.Main)
                        mainStreamFormat = videoStreamFormat;
                    else
                        alternativeStreamFormat = videoStreamFormat;
                }

                var reader = new UserScenarioProcessor();
                var userScenariosElements = channel.Descendants(xmlns + "UserScenarios");
                var userScenarios = reader.GetUserScenariosFromJson(userScenariosElements, _logger).ToList();  
                // Each channel is added to the ServerConfig that the caller cleared and keeps a
                // reference to its server.
                server.ServerConfig.AddActiveChannel(new Channel(id, server)
                {
                    Name = name,
                    IsEnabled = !isDisabled,
                    AllowedRealtime = allowedRealtime,
                    AllowedArchive = allowedArchive,
                    IsArchivingEnabled = isArchivingEnabled,
                    IsSoundEnabled = isSoundOn,
                    IsPtzEnabled = isPtzOn,
                    MainStreamFormat = mainStreamFormat,
                    AlternativeStreamFormat = alternativeStreamFormat,
                    UserScenarios = userScenarios
                });
            }
        }

        private string ParseXmlNamespace(XDocument doc)
        {
            if (doc?.Root == null)
            {
                throw new ServerConfigParseException("fail Parse Xml Namespace, doc = null");
            }

            // Returns the namespace in XName's {namespace} form, so callers can build names by
            // string concatenation such as prefix plus Channels. Without an xmlns attribute the
            // prefix is empty and names match unqualified elements.
            var xmlns = doc.Root.Attribute("xmlns");

            if (xmlns != null)
            {
                return "{" + xmlns.Value + "}";
            }

            return String.Empty;
        }

        private bool ParseCanGetVideo(XDocument doc)
        {
            if (doc?.Root == null)
            {
                throw new ServerConfigParseException("fail Parse can get video, doc = null");
            }

            var xmlns = ParseXmlNamespace(doc);
            // Only the first CanGetTranscodedVideoFromMobileServer child of any UserGroup counts.
            // A missing element allows video, while a present value that does not parse as a
            // boolean denies it.
            var parametersElement = doc.Root.Descendants(xmlns + "UserGroup").Elements()
                .FirstOrDefault(a => a.Name == xmlns + "CanGetTranscodedVideoFromMobileServer");

            bool result;

            if (parametersElement != null)
            {
                bool.TryParse(parametersElement.Value, out result);
            }
            else
            {
                result = true;
            }

            return result;
        }

        private void ParseUserGroupParams(IServerConfig s, XDocument doc, string xmlns)
        {
            if (doc?.Root == null)
            {
                throw new ServerConfigParseException("fail Parse User Group Params, doc = null");
            }

            var userGroup = xmlns + "UserGroup";
            // All UserGroup elements are gathered, and for each right the first matching child
            // across them is taken; each right defaults to false when absent.
            var rootElement = doc.Root.Descendants(userGroup).ToList();
            if (rootElement == null)
            {
                throw new ServerConfigParseException("fail Parse User Group Params, rootElement = null");
            }

            var canPtzElement = rootElement.Elements().FirstOrDefault(p => p.Name == xmlns + "CanPTZ");
            var canReceiveSoundElement = rootElement.Elements().FirstOrDefault(p => p.Name == xmlns + "CanReceiveSound");
            var canReceivePushElement = rootElement.Elements().FirstOrDefault(p => p.Name == xmlns + "CanReceiveMobilePush");
            var canRunUserScenariosElement = rootElement.Elements().FirstOrDefault(p => p.Name == xmlns + "CanRunUserScenarios");
            var canEditAnalytics = rootElement.Elements().FirstOrDefault(p => p.Name == xmlns + "CanAccessEditingAnalystPluginsInClient");

            bool canPtz;
            SetValueDefaultIfNull(canPtzElement, out canPtz, false);
            s.EnabledFeatures.CanPtz = canPtz;

            bool canReceiveSound;
            SetValueDefaultIfNull(canReceiveSoundElement, out canReceiveSound, false);
            s.EnabledFeatures.CanReceiveSound = canReceiveSound;

            bool canRunUserScenarios;
            SetValueDefaultIfNull(canRunUserScenariosElement, out canRunUserScenarios, false);
            s.EnabledFeatures.CanRunUserScenarios = canRunUserScenarios;
            
            bool isAnyFacesModuleEnabled;
            SetValueDefaultIfNull(canEditAnalytics, out isAnyFacesModuleEnabled, false);
            
            
            bool canReceivePush;
            SetValueDefaultIfNull(canReceivePushElement, out canReceivePush, false);
            s.EnabledFeatures.CanReceivePush = canReceivePush;
            
            
            // This can only keep or clear the flag ParseChannelsInfo computed: faces stay enabled
            // only if a channel qualified and the user may edit analyst plugins.
            s.EnabledFeatures.IsAnyFacesModuleEnabled &= isAnyFacesModuleEnabled;
            
        }

        /// <summary>
        /// A missing element yields the default; an element whose text does not parse as a boolean
        /// yields false whatever the default is.
        /// </summary>
        private void SetValueDefaultIfNull(XElement element, out bool param, bool defaultValue)
        {
            if (element != null)
                bool.TryParse(element.Value, out param);
            else
                param = defaultValue;
        }

        private bool ParseMobileServerInfo(IServerConfig s, XDocument doc, string xmlns)
        {
            if (doc?.Root == null)
            {
                throw new ServerConfigParseException("fail Parse Mobile ServerInfo, doc = null");
            }

            var mobileServerInfoXmlns = xmlns + "MobileServerInfo";
            var rootElement = doc.Root.Descendants(mobileServerInfoXmlns).ToList();
            // Push stays enabled only if the user group allowed it and the first MobileServerInfo
            // element has IsMobilePushEnabled set to true.
            if (rootElement.Count > 0)
            {
                var canReceivePush = s.EnabledFeatures.CanReceivePush && IsPushEnabledOnMobileServer(rootElement.First());
                s.EnabledFeatures.CanReceivePush = canReceivePush;
            }

            // Проверить разрешено ли подключение мобильных устройств
            var result = true;
            // IsEnabled is taken from any MobileServerInfo element. When it is absent, mobile
            // access counts as allowed, and a value that is not a boolean throws, failing the load
            // with ConfigurationUploadError.
            var isEnabledAttribute = rootElement.Attributes().FirstOrDefault(a => a.Name == "IsEnabled");
            if (isEnabledAttribute != null)
                result = Boolean.Parse(isEnabledAttribute.Value);

            if (!result)
                return false;

            // Each grandchild of MobileServerInfo describes one resolution level. Entries missing
            // Type, IsEnabled, Width or Height are skipped, and non-numeric sizes throw.
            foreach (var streamsInfoElement in rootElement.Elements())
            {
                foreach (var resolutionType in streamsInfoElement.Elements())
                {
                    var typeAttribute = resolutionType.Attribute("Type");
                    if (typeAttribute == null) continue;

                    var type = typeAttribute.Value;

                    var isEnabledValueAttribute = resolutionType.Attribute("IsEnabled");
                    if (isEnabledValueAttribute == null) continue;

                    bool.TryParse(isEnabledValueAttribute.Value, out var isEnabled);

                    var widthVal = resolutionType.Attribute("Width");
                    var heightVal = resolutionType.Attribute("Height");

                    if (widthVal == null || heightVal == null) continue;

                    var width = int.Parse(widthVal.Value);
                    var height = int.Parse(heightVal.Value);

                    // Disabled levels get fixed sizes: High becomes 1280x720 and Middle becomes
                    // 240x180. Low copies whatever MiddleResolution holds at that moment, so its
                    // value depends on whether Middle came earlier in the document. Unknown Type
                    // values change nothing.
                    switch (type)
                    {
                        case "High":
                            s.HighResolution = isEnabled ? new Resolution(width, height) : new Resolution(1280, 720);
                            break;
                        case "Middle":
                            s.MiddleResolution = isEnabled ? new Resolution(width, height) : new Resolution(240, 180);
                            break;
                        case "Low":
                            s.LowResolution = isEnabled ? new Resolution(width, height) : s.MiddleResolution;
                            break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A missing attribute and any value that fails to parse both count as push disabled; a
        /// parse failure is also logged.
        /// </summary>
        private bool IsPushEnabledOnMobileServer(XElement rootElement)
        {
            try
            {
                var isPushAttribute = rootElement.Attribute("IsMobilePushEnabled");
                if (isPushAttribute == null)
                    return false;
                return bool.Parse(isPushAttribute.Value);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "9d5fd1d4-6a04-457b-81fd-27f07f2c0433", "fail parse is push enabled");
                return false;
            }
        }

        private void ParseConfigurationParams(IServerConfig s, XDocument doc)
        {
            if (doc?.Root == null)
            {
                throw new ServerConfigParseException("fail Parse Configuration Params, doc = null");
            }

            // SenderId becomes ServerId through Guid.Parse, and ServerVersion becomes
            // VersionOfServer through the Version constructor, for example 2.6.1, which
            // LoadProfilesAsync later compares. Malformed values throw, and absent attributes
            // leave the fields unchanged.
            var senderIdVal = doc.Root.Attribute("SenderId");
            if (senderIdVal != null)
            {
                s.ServerId = Guid.Parse(senderIdVal.Value);
            }

            var serverVersion = doc.Root.Attribute("ServerVersion");
            if (serverVersion != null)
            {
                s.VersionOfServer = new Version(serverVersion.Value);
            }
        }

        private void ParseServerCapabilities(IServerConfig s, XDocument doc, string xmlns)
        {
            if (doc?.Root == null)
            {
                throw new ServerConfigParseException("fail Parse Server Capabilities, doc = null");
            }

            var capsXmlns = xmlns + "MobileDevicesCapabilities";

            var rootElement = doc.Root.Descendants(capsXmlns).ToList();

            // Each flag is taken from the first matching child across all
            // MobileDevicesCapabilities elements and defaults to false.
            var isProfilesSupported = rootElement.Elements().FirstOrDefault(a => a.Name == xmlns + "Profiles");
            var isSmartAssistantSupported = rootElement.Elements().FirstOrDefault(a => a.Name == xmlns + "SmartAssistant");
            SetValueDefaultIfNull(isProfilesSupported, out var profilesSupported, false);
            SetValueDefaultIfNull(isSmartAssistantSupported, out var assistantSupported, false);
            
            s.EnabledFeatures.IsProfilesSupported = profilesSupported;
            s.EnabledFeatures.IsSmartAssistantSupported = assistantSupported;
        }

        /// <summary>
        /// Used when the reply has no capability section; only profile support is cleared, and
        /// IsSmartAssistantSupported keeps its previous value.
        /// </summary>
        private void SetServerCapabilitiesByServerVersion(IServerConfig s)
        {
            s.EnabledFeatures.IsProfilesSupported = false;
        }

        /// <summary>
        /// Walks the security object tree depth-first with two stacks kept in step: one holds XML
        /// fragments still to read, and the other holds the node each fragment fills. The root node
        /// is created first, so without a RootSecurityObject element the tree is built from an
        /// empty root.
        /// </summary>
        private void ParseSecObjects(IServerConfig s, string config)
        {
            var stringReader = new StringReader(config);
            var xmlReader = XmlReader.Create(stringReader);
            var rootSecObject = new XmlSecObjectInfo();

            // ReadToDescendant matches by element name only, so the namespace prefix used by the
            // other parsers plays no part here.
            if (xmlReader.ReadToDescendant("RootSecurityObject"))
            {
                var strInfo = xmlReader.ReadOuterXml().Trim(' ', '\n');
                var strInfos = new Stack<string>();
                strInfos.Push(strInfo);

                var objects = new Stack<XmlSecObjectInfo>();
                objects.Push(rootSecObject);

                while (strInfos.Count > 0)
                {
                    ReadNextSecObject(strInfos, objects);
                }
            }

            s.SecObjectInfo = rootSecObject.GetTree();
        }

        private void ReadNextSecObject(Stack<string> strInfos, Stack<XmlSecObjectInfo> objects)
        {
            // A fragment and its node are popped together, so the two stacks must always be pushed
            // in pairs or fragments would fill the wrong nodes.
            var current = objects.Pop();

            var objectReader = XmlReader.Create(new StringReader(strInfos.Pop()));

            if (objectReader.ReadToFollowing("ChildSecurityObjects"))
            {
                var childSecObjectsReader = XmlReader.Create(new StringReader(objectReader.ReadOuterXml().Trim(' ', '\n')));

                while (childSecObjectsReader.ReadToFollowing("SecObjectInfo"))
                {
                    var secObjectInfo = new XmlSecObjectInfo();
                    current.ChildSecObjects.Add(secObjectInfo);

                    secObjectInfo.Name = childSecObjectsReader.GetAttribute("Name");
                    // An Id that is not a valid Guid is stored as Guid.Empty.
                    Guid.TryParse(childSecObjectsReader.GetAttribute("Id"), out var id);
                    secObjectInfo.Id = id;
                    // ReadOuterXml returns this child's whole subtree and moves the reader past
                    // it, so nested SecObjectInfo elements are not seen at this level; they are
                    // handled when this child's fragment is popped.
                    var childStrInfo = childSecObjectsReader.ReadOuterXml();
                    objects.Push(secObjectInfo);
                    strInfos.Push(childStrInfo);
                }
            }

            // The search continues from where the child objects block ended, so only a
            // ChildChannels element after that point is found.
            if (objectReader.ReadToFollowing("ChildChannels"))
            {
                var childChannelsReader =
                    XmlReader.Create(new StringReader(objectReader.ReadOuterXml().Trim(' ', '\n')));

                var hasChannel = childChannelsReader.ReadToFollowing("ChannelId");
                while (hasChannel)
                {
                    // An unparsable ChannelId is added as Guid.Empty.
                    Guid.TryParse(childChannelsReader.ReadElementContentAsString(), out var channelId);
                    current.ChildChannels.Add(channelId);
                    // ReadElementContentAsString leaves the reader on the node after the element,
                    // which may already be the next ChannelId; checking that first keeps
                    // ReadToFollowing from skipping past it.
                    hasChannel = (childChannelsReader.NodeType == XmlNodeType.Element && childChannelsReader.Name == "ChannelId")
                        || childChannelsReader.ReadToFollowing("ChannelId");
                }
            }
        }

        /// <summary>
        /// Produces, for example, the server Url followed by
        /// /configex?usertype=..&amp;sessionid=..&amp;computerid=.., with the user type taken from
        /// the connection parameters.
        /// </summary>
        private string BuildRequestUrl(ServerConnectionParams connParams, string requestPath)
        {
            var usertype = connParams.GetUserType();
            return $"{connParams.Url}/{requestPath}?usertype={usertype}&sessionid={_environmentService.SessionId}&computerid={_environmentService.DeviceInfo.DeviceId}";
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Helpers.ChannelsTree;
using Core.Helpers.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace Core.Helpers.Storage
{
    /// <summary>
    /// Keeps the server list in memory and as JSON in servers.json under the app's data folder:
    /// each server with its views, LastViewId and the configuration of its last connect, so a
    /// server can be shown or matched to a push message without connecting again. The file is
    /// read on first use and rewritten on every change; the same server objects are handed out
    /// until they are replaced or removed.
    /// </summary>
    public class ServersStorage : IServersStorage
    {
        const string FileName = "servers.json";

        readonly object _gate = new object();
        readonly ILogger _logger;
        readonly string _filePath;
        List<IServer> _servers;

        public ServersStorage(ILogger logger)
        {
            _logger = logger;
            _filePath = Path.Combine(FileSystem.AppDataDirectory, FileName);
        }

        public event EventHandler ServersUpdated;

        public IEnumerable<IServer> GetAllServers()
        {
            lock (_gate)
            {
                // A copy, so callers may save or remove servers while going through it.
                return Servers.ToList();
            }
        }

        public IServer GetServer(Guid serversStorageId)
        {
            lock (_gate)
            {
                return Servers.FirstOrDefault(s => s.ServersStorageId == serversStorageId);
            }
        }

        public IServer GetServerByServerId(Guid serverId, bool returnInternalServer = false)
        {
            return FindByServerId(serverId, s => true, returnInternalServer);
        }

        public IServer FindServer(Guid serverId, string userName)
        {
            return FindByServerId(serverId, s => s.User == userName, false);
        }

        public void SaveServer(IServer server)
        {
            if (server == null)
            {
                throw new ArgumentNullException(nameof(server));
            }

            lock (_gate)
            {
                var index = Servers.FindIndex(s => s.ServersStorageId == server.ServersStorageId);
                if (index >= 0)
                {
                    Servers[index] = server;
                }
                else
                {
                    Servers.Add(server);
                }

                WriteFile();
            }

            ServersUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void RemoveServer(IServer server)
        {
            if (server == null)
            {
                throw new ArgumentNullException(nameof(server));
            }

            lock (_gate)
            {
                if (Servers.RemoveAll(s => s.ServersStorageId == server.ServersStorageId) == 0)
                {
                    return;
                }

                WriteFile();
            }

            ServersUpdated?.Invoke(this, EventArgs.Empty);
        }

        List<IServer> Servers => _servers ?? (_servers = ReadFile());

        /// <summary>
        /// Servers that were never connected have an empty ServerId and match nothing. A cloud
        /// account matches through any of its internal servers.
        /// </summary>
        IServer FindByServerId(Guid serverId, Func<IServer, bool> userMatches, bool returnInternalServer)
        {
            if (serverId == Guid.Empty)
            {
                return null;
            }

            lock (_gate)
            {
                foreach (var server in Servers)
                {
                    if (server.ServerConfig.ServerId == serverId && userMatches(server))
                    {
                        return server;
                    }

                    if (server is CloudServer cloudServer)
                    {
                        var internalServer = cloudServer.InternalServers
                            .FirstOrDefault(s => s.ServerConfig.ServerId == serverId && userMatches(s));
                        if (internalServer != null)
                        {
                            return returnInternalServer ? (IServer)internalServer : cloudServer;
                        }
                    }
                }

                return null;
            }
        }

        List<IServer> ReadFile()
        {
            if (!File.Exists(_filePath))
            {
                return new List<IServer>();
            }

            try
            {
                var serializer = CreateSerializer();
                using (var reader = new JsonTextReader(new StreamReader(_filePath)))
                {
                    return serializer.Deserialize<List<IServer>>(reader)?.Where(s => s != null).ToList() ?? new List<IServer>();
                }
            }
            catch (Exception ex)
            {
                // Kept aside, since the next save would overwrite it.
                _logger.LogError(ex, "3F0B7C52-5D1E-4C8A-9E57-0B1D2A6C4E91", $"Couldn't read the servers from {_filePath}, starting with none", true);
                TryCopy(_filePath, _filePath + ".bad");
                return new List<IServer>();
            }
        }

        /// <summary>
        /// Written to a temporary file first, so a failed write leaves the previous list whole. A
        /// failure is logged; the list in memory stays as it is.
        /// </summary>
        void WriteFile()
        {
            var tempPath = _filePath + ".tmp";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                var serializer = CreateSerializer();
                using (var writer = new StreamWriter(tempPath))
                {
                    serializer.Serialize(writer, Servers);
                }

                if (File.Exists(_filePath))
                {
                    File.Replace(tempPath, _filePath, null);
                }
                else
                {
                    File.Move(tempPath, _filePath);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "A6D2E4F1-7C3B-4B9E-8F05-61C9D8E2B7A4", $"Couldn't write the servers to {_filePath}", true);
            }
        }

        void TryCopy(string source, string destination)
        {
            try
            {
                File.Copy(source, destination, true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "C81E5B3D-2A94-4F60-B7D8-93E0F4A1C625", $"Couldn't keep a copy of {source}");
            }
        }

        static JsonSerializer CreateSerializer()
        {
            var servers = new ServerConverter();
            return JsonSerializer.Create(new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                Converters =
                {
                    servers,
                    new ChannelConverter(servers),
                    new ResolutionConverter(),
                    new ChannelTreeConverter(),
                    new VersionConverter()
                }
            });
        }

        /// <summary>
        /// Reads a server as SelfManagedServer or CloudServer by its ServerType and keeps it as
        /// the owner of the channels read inside it. Writing is left to the default.
        /// </summary>
        sealed class ServerConverter : JsonConverter
        {
            readonly Stack<IServer> _owners = new Stack<IServer>();

            public override bool CanWrite => false;

            /// <summary>
            /// The server whose JSON is being read, or null outside any server.
            /// </summary>
            public IServer CurrentOwner => _owners.Count > 0 ? _owners.Peek() : null;

            public override bool CanConvert(Type objectType)
            {
                return typeof(IServer).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }

                var json = JObject.Load(reader);
                var isCloud = objectType == typeof(CloudServer)
                              || (objectType != typeof(SelfManagedServer)
                                  && json[nameof(IServer.ServerType)]?.ToObject<ServerType>(serializer) == ServerType.Cloud);
                IServer server = isCloud ? (IServer)new CloudServer() : new SelfManagedServer();

                _owners.Push(server);
                try
                {
                    using (var serverReader = json.CreateReader())
                    {
                        serializer.Populate(serverReader, server);
                    }
                }
                finally
                {
                    _owners.Pop();
                }

                if (server is CloudServer cloudServer)
                {
                    ShareInternalChannels(cloudServer);
                }

                return server;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// On connect a cloud account takes its channels from its internal servers, so each is
            /// given back that server's channel, which knows where to play from. InternalServers
            /// grows with every connect, so the latest servers are looked at first.
            /// </summary>
            static void ShareInternalChannels(CloudServer cloudServer)
            {
                var channels = cloudServer.ServerConfig.ActiveChannels;
                for (var i = 0; i < channels.Count; i++)
                {
                    var cameraId = channels[i].CameraId;
                    var internalChannel = Enumerable.Reverse(cloudServer.InternalServers)
                        .SelectMany(s => s.ServerConfig.ActiveChannels)
                        .FirstOrDefault(c => c.CameraId == cameraId);
                    if (internalChannel != null)
                    {
                        channels[i] = internalChannel;
                    }
                }
            }
        }

        /// <summary>
        /// Creates each channel linked to the self-managed server being read; a cloud account's
        /// own channels are linked afterwards, see ShareInternalChannels.
        /// </summary>
        sealed class ChannelConverter : CustomCreationConverter<Channel>
        {
            readonly ServerConverter _servers;

            public ChannelConverter(ServerConverter servers)
            {
                _servers = servers;
            }

            public override Channel Create(Type objectType)
            {
                var owner = _servers.CurrentOwner;
                return new Channel(Guid.Empty, owner is CloudServer ? null : owner);
            }
        }

        /// <summary>
        /// Resolution has no parameterless constructor, so it is written and read as its size.
        /// </summary>
        sealed class ResolutionConverter : JsonConverter<Resolution>
        {
            public override void WriteJson(JsonWriter writer, Resolution value, JsonSerializer serializer)
            {
                if (value == null)
                {
                    writer.WriteNull();
                    return;
                }

                new JObject
                {
                    { nameof(Resolution.Width), value.Width },
                    { nameof(Resolution.Height), value.Height }
                }.WriteTo(writer);
            }

            public override Resolution ReadJson(JsonReader reader, Type objectType, Resolution existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }

                var json = JObject.Load(reader);
                return new Resolution(json.Value<int>(nameof(Resolution.Width)), json.Value<int>(nameof(Resolution.Height)));
            }
        }

        /// <summary>
        /// Writes a tree node as its item and children, leaving out Parent; reading links every
        /// child to its parent again.
        /// </summary>
        sealed class ChannelTreeConverter : JsonConverter<TreeNode<ChannelNodeItem>>
        {
            const string ItemName = nameof(TreeNode<ChannelNodeItem>.Item);
            const string ChildrenName = nameof(TreeNode<ChannelNodeItem>.Children);

            public override void WriteJson(JsonWriter writer, TreeNode<ChannelNodeItem> value, JsonSerializer serializer)
            {
                if (value == null)
                {
                    writer.WriteNull();
                    return;
                }

                writer.WriteStartObject();
                writer.WritePropertyName(ItemName);
                serializer.Serialize(writer, value.Item);
                writer.WritePropertyName(ChildrenName);
                writer.WriteStartArray();
                foreach (var child in value.Children)
                {
                    WriteJson(writer, child, serializer);
                }

                writer.WriteEndArray();
                writer.WriteEndObject();
            }

            public override TreeNode<ChannelNodeItem> ReadJson(JsonReader reader, Type objectType, TreeNode<ChannelNodeItem> existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                return reader.TokenType == JsonToken.Null ? null : ReadNode(JObject.Load(reader), serializer);
            }

            static TreeNode<ChannelNodeItem> ReadNode(JObject json, JsonSerializer serializer)
            {
                var node = new TreeNode<ChannelNodeItem>(json[ItemName]?.ToObject<ChannelNodeItem>(serializer), null);
                if (json[ChildrenName] is JArray children)
                {
                    foreach (var child in children.OfType<JObject>())
                    {
                        node.Add(ReadNode(child, serializer));
                    }
                }

                return node;
            }
        }
    }
}

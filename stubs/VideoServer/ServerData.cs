// Stand-in for a video-surveillance server's own configuration: what its administrator set up
// (users and groups with their rights, channels with their streams, sound, PTZ and recording
// schedule, the security-object tree, server views, cloud accounts) and its cameras' pictures,
// read from the data folder the stand-in ships.
using System.Text.Json;

namespace VideoServer
{
    /// <summary>
    /// Everything read from the data folder; loaded once and not changed while serving.
    /// </summary>
    public sealed class ServerData
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        public ServerSettings Server { get; private set; }

        public List<UserGroup> Groups { get; private set; }

        public List<User> Users { get; private set; }

        public List<Channel> Channels { get; private set; }

        public TreeNode Tree { get; private set; }

        public List<View> Views { get; private set; }

        public List<CloudAccount> CloudAccounts { get; private set; }

        public static ServerData Load(string folder)
        {
            T Read<T>(string name) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(folder, name)), JsonOptions);

            var users = Read<UsersFile>("users.json");
            var data = new ServerData
            {
                Server = Read<ServerSettings>("server.json"),
                Groups = users.Groups,
                Users = users.Users,
                Channels = Read<List<Channel>>("channels.json"),
                Tree = Read<TreeNode>("tree.json"),
                Views = Read<List<View>>("views.json"),
                CloudAccounts = Read<List<CloudAccount>>("cloud.json")
            };
            foreach (var channel in data.Channels)
            {
                channel.LoadFrames(folder);
            }
            return data;
        }

        public Channel FindChannel(Guid id)
        {
            return Channels.FirstOrDefault(c => c.Id == id);
        }

        public UserGroup GroupOf(User user)
        {
            return Groups.First(g => g.Name == user.Group);
        }

        private sealed class UsersFile
        {
            public List<UserGroup> Groups { get; set; }

            public List<User> Users { get; set; }
        }
    }

    public sealed class ServerSettings
    {
        public Guid Id { get; set; }

        public Guid SenderId { get; set; }

        public string ServerVersion { get; set; }

        /// <summary>
        /// Refuse plain HTTP and point the client at the HTTPS port.
        /// </summary>
        public bool BlockHttp { get; set; }

        public MobileServerSettings MobileServer { get; set; }

        public ServerCapabilities Capabilities { get; set; }
    }

    public sealed class MobileServerSettings
    {
        public bool IsEnabled { get; set; }

        public bool IsMobilePushEnabled { get; set; }

        public List<MobileResolution> Resolutions { get; set; } = new List<MobileResolution>();
    }

    public sealed class MobileResolution
    {
        public string Type { get; set; }

        public bool IsEnabled { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }

    public sealed class ServerCapabilities
    {
        public bool Profiles { get; set; }

        public bool SmartAssistant { get; set; }
    }

    /// <summary>
    /// Rights shared by the group's users. Realtime and Archive list channel ids, "*" for all.
    /// </summary>
    public sealed class UserGroup
    {
        public string Name { get; set; }

        public bool CanPTZ { get; set; }

        public bool CanReceiveSound { get; set; }

        public bool CanReceiveMobilePush { get; set; }

        public bool CanRunUserScenarios { get; set; }

        public bool CanAccessEditingAnalystPluginsInClient { get; set; }

        public bool CanGetTranscodedVideoFromMobileServer { get; set; } = true;

        public List<string> Realtime { get; set; } = new List<string>();

        public List<string> Archive { get; set; } = new List<string>();

        public bool MayWatch(Channel channel)
        {
            return Lists(Realtime, channel);
        }

        public bool MayWatchArchive(Channel channel)
        {
            return Lists(Archive, channel);
        }

        private static bool Lists(List<string> ids, Channel channel)
        {
            return ids.Any(id => id == "*" || Guid.TryParse(id, out var guid) && guid == channel.Id);
        }
    }

    /// <summary>
    /// Type is "Internal" or "ActiveDirectory", as the client's usertype parameter names them.
    /// </summary>
    public sealed class User
    {
        public string Login { get; set; }

        public string Password { get; set; } = string.Empty;

        public string Type { get; set; } = "Internal";

        public string Group { get; set; }

        public bool Blocked { get; set; }

        public bool IsActiveDirectory => Type == "ActiveDirectory";
    }

    public sealed class Channel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// A channel not attached to this server is listed without AttachedToServer, which the
        /// client skips.
        /// </summary>
        public bool AttachedToServer { get; set; } = true;

        public bool IsDisabled { get; set; }

        public bool IsSoundOn { get; set; }

        public bool IsArchivingEnabled { get; set; }

        public bool IsPtzOn { get; set; }

        public bool? IsFaceAnalystEnabled { get; set; }

        /// <summary>
        /// Folder of the camera's JPEG pictures, in name order: the MJPEG streams and what the
        /// server transcodes for "mobile" requests.
        /// </summary>
        public string Frames { get; set; }

        public List<StreamSettings> Streams { get; set; } = new List<StreamSettings>();

        public List<UserScenario> UserScenarios { get; set; } = new List<UserScenario>();

        public RecordingSchedule Archive { get; set; }

        public PtzSettings Ptz { get; set; }

        public List<byte[]> Jpegs { get; private set; } = new List<byte[]>();

        public bool HasArchive => IsArchivingEnabled && Archive != null;

        /// <summary>
        /// The stream the request names: Main when none is named, Alternative falling back to Main;
        /// null for a name the client does not send.
        /// </summary>
        public StreamSettings FindStream(string streamType)
        {
            var main = Streams.FirstOrDefault(s => s.Type == "Main") ?? Streams.FirstOrDefault();
            switch (streamType)
            {
                case null:
                case "Main":
                    return main;
                case "Alternative":
                    return Streams.FirstOrDefault(s => s.Type == "Alternative") ?? main;
                default:
                    return null;
            }
        }

        internal void LoadFrames(string folder)
        {
            if (Frames != null)
            {
                Jpegs = Directory.GetFiles(Path.Combine(folder, Frames), "*.jpg")
                    .OrderBy(f => f, StringComparer.Ordinal)
                    .Select(File.ReadAllBytes)
                    .ToList();
            }
            foreach (var stream in Streams.Where(s => s.File != null))
            {
                var bytes = File.ReadAllBytes(Path.Combine(folder, stream.File));
                stream.AccessUnits = stream.IsHevc ? H264AccessUnit.SplitHevc(bytes) : H264AccessUnit.Split(bytes);
            }
        }
    }

    /// <summary>
    /// Format is a StreamFormat name of the configuration: MJPEG (the channel's pictures), H264
    /// (File, an Annex-B stream whose every group of pictures starts with SPS, PPS and IDR) or HEVC
    /// (File, an Annex-B stream whose VPS, SPS and PPS come before its first IDR).
    /// Fps is the camera's frame rate.
    /// </summary>
    public sealed class StreamSettings
    {
        public string Type { get; set; }

        public string Format { get; set; }

        public string File { get; set; }

        public double Fps { get; set; } = 4;

        public bool IsH264 => Format == "H264";

        public bool IsHevc => Format == "HEVC";

        public List<H264AccessUnit> AccessUnits { get; set; } = new List<H264AccessUnit>();
    }

    public sealed class UserScenario
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Recording repeated every day (UTC) over the last Days days, up to the present moment.
    /// </summary>
    public sealed class RecordingSchedule
    {
        public int Days { get; set; } = 1;

        public List<DailyInterval> Daily { get; set; } = new List<DailyInterval>();

        /// <summary>
        /// Everything recorded until now, oldest first, intervals that touch joined into one.
        /// </summary>
        public List<(DateTime From, DateTime To)> Recorded(DateTime now)
        {
            var result = new List<(DateTime From, DateTime To)>();
            for (var day = now.Date.AddDays(1 - Days); day <= now.Date; day = day.AddDays(1))
            {
                foreach (var interval in Daily.OrderBy(i => i.From))
                {
                    var from = day + interval.From;
                    var to = day + interval.To;
                    if (to > now)
                    {
                        to = now;
                    }
                    if (from >= to)
                    {
                        continue;
                    }
                    if (result.Count > 0 && result[^1].To >= from)
                    {
                        result[^1] = (result[^1].From, to > result[^1].To ? to : result[^1].To);
                    }
                    else
                    {
                        result.Add((from, to));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The recorded moment playback goes on from: time itself when recorded, else the start
        /// of the next recording (forward) or the end of the previous one (backward); null past the
        /// last or before the first.
        /// </summary>
        public DateTime? Seek(DateTime time, bool forward, DateTime now)
        {
            var recorded = Recorded(now);
            if (forward)
            {
                var next = recorded.FirstOrDefault(r => r.To > time);
                return next == default ? null : (next.From > time ? next.From : time);
            }
            var previous = recorded.LastOrDefault(r => r.From < time);
            return previous == default ? null : (previous.To < time ? previous.To : time);
        }
    }

    public sealed class DailyInterval
    {
        public TimeSpan From { get; set; }

        /// <summary>
        /// "24:00:00" is the end of the day.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(DayTimeConverter))]
        public TimeSpan To { get; set; }

        private sealed class DayTimeConverter : System.Text.Json.Serialization.JsonConverter<TimeSpan>
        {
            public override TimeSpan Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                var text = reader.GetString();
                return text == "24:00:00" ? TimeSpan.FromDays(1) : TimeSpan.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            }

            public override void Write(Utf8JsonWriter writer, TimeSpan value, JsonSerializerOptions options)
            {
                writer.WriteStringValue(value.ToString());
            }
        }
    }

    /// <summary>
    /// What the camera's PTZ head can do: Supports lists the capability names of the client's
    /// PtzCapabilities without their "Supports" ending; StepMoves and ContinuousMoves are
    /// direction names (Left Top Right Bottom LeftTop RightTop RightBottom LeftBottom, Diagonal,
    /// Any, None). Width and Height are the picture size move-to points refer to.
    /// </summary>
    public sealed class PtzSettings
    {
        public List<string> Supports { get; set; } = new List<string>();

        public string StepMoves { get; set; } = "None";

        public string ContinuousMoves { get; set; } = "None";

        public int Width { get; set; }

        public int Height { get; set; }

        public PtzPosition Home { get; set; } = new PtzPosition();

        public List<PtzPosition> Presets { get; set; } = new List<PtzPosition>();

        public bool Can(string capability)
        {
            return Supports.Contains(capability);
        }
    }

    public sealed class PtzPosition
    {
        public string Name { get; set; }

        public double Pan { get; set; }

        public double Tilt { get; set; }

        public double Zoom { get; set; } = 1;
    }

    public sealed class TreeNode
    {
        public string Name { get; set; }

        public Guid Id { get; set; }

        public List<TreeNode> Children { get; set; } = new List<TreeNode>();

        public List<Guid> Channels { get; set; } = new List<Guid>();
    }

    /// <summary>
    /// A server view, served as the client's profiles read it; GridType is a ServerGridTypes name.
    /// </summary>
    public sealed class View
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string GridType { get; set; }

        public List<ViewCell> Cells { get; set; } = new List<ViewCell>();
    }

    public sealed class ViewCell
    {
        public Guid CameraId { get; set; }

        public int Position { get; set; }
    }

    /// <summary>
    /// A cloud user: e-mail and password, the login its servers know it by, and their addresses
    /// ("self" is this stand-in's HTTPS address; another name, one of VideoServerHost.OtherServers).
    /// </summary>
    public sealed class CloudAccount
    {
        public string Email { get; set; }

        public string Password { get; set; }

        public string ServerLogin { get; set; }

        public List<string> ServersUrls { get; set; } = new List<string>();
    }

    /// <summary>
    /// One frame of an H.264 stream in Annex-B form (4-byte start codes): the parameter sets and
    /// IDR of a key frame, or one P slice. Of an H.265 stream: one slice (3-byte start code), and
    /// for a key frame the parameter sets apart (4-byte start codes), as the client reads them.
    /// </summary>
    public sealed class H264AccessUnit
    {
        public byte[] Data { get; set; }

        public bool IsKeyFrame { get; set; }

        public byte[] CodecInitData { get; set; }

        /// <summary>
        /// Cuts a stream after each slice; SPS and PPS before a slice belong to its frame.
        /// </summary>
        public static List<H264AccessUnit> Split(byte[] stream)
        {
            var units = new List<H264AccessUnit>();
            var current = new List<byte>();
            var key = false;
            foreach (var nal in NalUnits(stream))
            {
                var type = nal[0] & 0x1F;
                current.AddRange(new byte[] { 0, 0, 0, 1 });
                current.AddRange(nal);
                key |= type == 5;
                if (type == 1 || type == 5)
                {
                    units.Add(new H264AccessUnit { Data = current.ToArray(), IsKeyFrame = key });
                    current.Clear();
                    key = false;
                }
            }
            return units;
        }

        /// <summary>
        /// Cuts an H.265 stream into its slices; each key frame (IRAP) takes the last VPS, SPS and
        /// PPS seen before it.
        /// </summary>
        public static List<H264AccessUnit> SplitHevc(byte[] stream)
        {
            var units = new List<H264AccessUnit>();
            var parameterSets = new SortedDictionary<int, byte[]>();
            foreach (var nal in NalUnits(stream))
            {
                var type = (nal[0] >> 1) & 0x3F;
                if (type >= 32 && type <= 34)
                {
                    parameterSets[type] = nal;
                }
                else if (type < 32)
                {
                    var key = type >= 16 && type <= 21;
                    units.Add(new H264AccessUnit
                    {
                        Data = new byte[] { 0, 0, 1 }.Concat(nal).ToArray(),
                        IsKeyFrame = key,
                        CodecInitData = key ? parameterSets.Values.SelectMany(p => new byte[] { 0, 0, 0, 1 }.Concat(p)).ToArray() : null
                    });
                }
            }
            return units;
        }

        private static IEnumerable<byte[]> NalUnits(byte[] stream)
        {
            var starts = new List<(int Code, int Payload)>();
            for (var i = 0; i + 2 < stream.Length; i++)
            {
                if (stream[i] == 0 && stream[i + 1] == 0 && stream[i + 2] == 1)
                {
                    starts.Add((i > 0 && stream[i - 1] == 0 ? i - 1 : i, i + 3));
                    i += 2;
                }
            }
            for (var n = 0; n < starts.Count; n++)
            {
                var end = n + 1 < starts.Count ? starts[n + 1].Code : stream.Length;
                yield return stream[starts[n].Payload..end];
            }
        }
    }
}

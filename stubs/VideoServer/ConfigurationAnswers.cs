// Stand-in for a video-surveillance server's description of itself to a mobile client: the
// configuration (/configex), the server views (/command?type=getprofiles) and the recorded
// fragments of a channel's archive (/archivefragments), built for the user who asks.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace VideoServer
{
    public static class ConfigurationAnswers
    {
        /// <summary>
        /// Root attributes, channels with their streams and this user's rights on them, the
        /// group's rights, the mobile server's settings, the capabilities and the security-object
        /// tree (each object's ChildSecurityObjects before its ChildChannels, as the client reads
        /// them).
        /// </summary>
        public static XDocument Configuration(ServerData data, User user)
        {
            var group = data.GroupOf(user);
            var server = data.Server;
            var mobile = server.MobileServer;
            return new XDocument(new XElement("Configuration",
                new XAttribute("Id", server.Id),
                new XAttribute("SenderId", server.SenderId),
                new XAttribute("ServerVersion", server.ServerVersion),
                new XElement("Channels", data.Channels.Select(c => ChannelElement(c, group))),
                new XElement("UserGroup",
                    new XAttribute("Name", group.Name),
                    Flag("CanPTZ", group.CanPTZ),
                    Flag("CanReceiveSound", group.CanReceiveSound),
                    Flag("CanReceiveMobilePush", group.CanReceiveMobilePush),
                    Flag("CanRunUserScenarios", group.CanRunUserScenarios),
                    Flag("CanAccessEditingAnalystPluginsInClient", group.CanAccessEditingAnalystPluginsInClient),
                    Flag("CanGetTranscodedVideoFromMobileServer", group.CanGetTranscodedVideoFromMobileServer)),
                new XElement("MobileServerInfo",
                    new XAttribute("IsEnabled", Text(mobile.IsEnabled)),
                    new XAttribute("IsMobilePushEnabled", Text(mobile.IsMobilePushEnabled)),
                    new XElement("StreamsInfo", mobile.Resolutions.Select(r => new XElement("Resolution",
                        new XAttribute("Type", r.Type),
                        new XAttribute("IsEnabled", Text(r.IsEnabled)),
                        new XAttribute("Width", r.Width),
                        new XAttribute("Height", r.Height))))),
                new XElement("MobileDevicesCapabilities",
                    Flag("Profiles", server.Capabilities.Profiles),
                    Flag("SmartAssistant", server.Capabilities.SmartAssistant)),
                SecurityObject("RootSecurityObject", data.Tree)));
        }

        /// <summary>
        /// The server views as JSON, each cell kept only for a channel the user may watch live or
        /// in the archive.
        /// </summary>
        public static string Profiles(ServerData data, User user)
        {
            var group = data.GroupOf(user);
            bool Visible(Guid id)
            {
                var channel = data.FindChannel(id);
                return channel != null && (group.MayWatch(channel) || group.MayWatchArchive(channel));
            }

            var views = data.Views.Select(v => new View
            {
                Id = v.Id,
                Name = v.Name,
                GridType = v.GridType,
                Cells = v.Cells.Where(c => Visible(c.CameraId)).ToList()
            });
            return JsonSerializer.Serialize(views);
        }

        /// <summary>
        /// The recorded intervals that meet [from, to], cut to it. A piece's id is made from the
        /// channel and the piece's bounds, so the same piece keeps its id from one answer to the
        /// next and a differently cut one gets another.
        /// </summary>
        public static XDocument ArchiveFragments(Channel channel, DateTime from, DateTime to, DateTime now)
        {
            var pieces = channel.Archive.Recorded(now)
                .Where(r => r.To > from && r.From < to)
                .Select(r => (From: r.From > from ? r.From : from, To: r.To < to ? r.To : to));
            return new XDocument(new XElement("ArchiveFragmentsList",
                new XElement("FragmentsRequestTime", XmlTime(now)),
                new XElement("Fragments", pieces.Select(p => new XElement("ArchiveFragment",
                    new XElement("Id", PieceId(channel.Id, p.From, p.To)),
                    new XElement("FromTime", XmlTime(p.From)),
                    new XElement("ToTime", XmlTime(p.To)))))));
        }

        private static XElement ChannelElement(Channel channel, UserGroup group)
        {
            var element = new XElement("ChannelInfo",
                new XAttribute("Id", channel.Id),
                new XAttribute("Name", channel.Name),
                channel.AttachedToServer ? new XAttribute("AttachedToServer", "true") : null,
                new XAttribute("IsDisabled", Text(channel.IsDisabled)),
                new XAttribute("IsSoundOn", Text(channel.IsSoundOn)),
                new XAttribute("AllowedRealtime", Text(group.MayWatch(channel))),
                new XAttribute("IsArchivingEnabled", Text(channel.IsArchivingEnabled)),
                new XAttribute("AllowedArchive", Text(group.MayWatchArchive(channel))),
                new XAttribute("IsPtzOn", Text(channel.IsPtzOn)),
                channel.IsFaceAnalystEnabled is bool faces ? new XAttribute("IsFaceAnalystEnabled", Text(faces)) : null,
                new XElement("Streams", channel.Streams.Select(s => new XElement("StreamInfo",
                    new XAttribute("StreamType", s.Type),
                    new XAttribute("StreamFormat", s.Format)))));
            if (channel.UserScenarios.Count > 0)
            {
                element.Add(new XElement("UserScenarios", JsonSerializer.Serialize(channel.UserScenarios)));
            }
            return element;
        }

        private static XElement SecurityObject(string elementName, TreeNode node)
        {
            return new XElement(elementName,
                new XAttribute("Name", node.Name),
                new XAttribute("Id", node.Id),
                new XElement("ChildSecurityObjects", node.Children.Select(c => SecurityObject("SecObjectInfo", c))),
                new XElement("ChildChannels", node.Channels.Select(id => new XElement("ChannelId", id))));
        }

        private static XElement Flag(string name, bool value)
        {
            return new XElement(name, Text(value));
        }

        private static string Text(bool value)
        {
            return value ? "true" : "false";
        }

        private static string XmlTime(DateTime time)
        {
            return time.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }

        private static Guid PieceId(Guid channelId, DateTime from, DateTime to)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes($"{channelId}|{XmlTime(from)}|{XmlTime(to)}"));
            return new Guid(bytes);
        }
    }
}

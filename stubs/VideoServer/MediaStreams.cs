// Stand-in for a video-surveillance server's video delivery to a mobile client: a channel's live
// or archive stream ("videodata": the camera's stream as it is; "mobile": pictures transcoded to
// JPEG) as a stream of parts with the headers the client's parser reads, with G.711 sound when
// asked, the end-of-archive part, and the one-frame answer.
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Http;

namespace VideoServer
{
    public static class MediaStreams
    {
        private const string AudioType = "audio, MediaType=G711U, SamplesPerSecond=8000, BitsPerSample=8, Channels=1, Bitrate=64000";
        private const int SampleRate = 8000;
        private const double ToneHz = 440;

        /// <summary>
        /// Answers {url}/videodata or {url}/mobile with the query ChannelConnectionParams,
        /// ArchiveConnectionParams or FrameLoader build; each sound part sent goes to soundSent.
        /// </summary>
        public static async Task ServeAsync(HttpContext context, ServerData data, User user, bool transcoded, CancellationToken stopping,
            Action<byte[]> soundSent)
        {
            var query = context.Request.Query;
            if (!Guid.TryParse(query["channelid"], out var channelId) || data.FindChannel(channelId) is not Channel channel)
            {
                await Answer(context, 404, "Unknown channel");
                return;
            }
            var group = data.GroupOf(user);
            var archive = query["mode"] == "archive";
            var allowed = (archive ? channel.HasArchive && group.MayWatchArchive(channel) : group.MayWatch(channel))
                && (!transcoded || group.CanGetTranscodedVideoFromMobileServer);
            var stream = channel.FindStream(query["streamtype"]);
            if (channel.IsDisabled || !allowed)
            {
                await Answer(context, 403, "Access denied");
                return;
            }
            if (stream == null || !TryReadPlayback(query, archive, out var start, out var speed, out var forward))
            {
                await Answer(context, 400, "Unknown request");
                return;
            }
            var h264 = !transcoded && (stream.IsH264 || stream.IsHevc);
            if (h264 ? stream.AccessUnits.Count == 0 : channel.Jpegs.Count == 0)
            {
                await Answer(context, 404, "No video from the camera");
                return;
            }

            context.Response.ContentType = "multipart/x-mixed-replace; boundary=frame";
            if (query["oneframeonly"] == "true")
            {
                await SendOneFrameAsync(context, channel, stream, archive, start);
                return;
            }

            var fps = int.TryParse(query["fps"], out var asked) ? Math.Clamp(asked, 1, 30) : (int)Math.Ceiling(stream.Fps);
            var sound = query["sound"] == "on" && query["soundformat"] == "g711u" && channel.IsSoundOn && group.CanReceiveSound;
            using var cancel = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, stopping);
            try
            {
                await StreamAsync(context.Response.Body, channel, stream, h264, archive, start, speed, forward, fps, sound ? soundSent : null, cancel.Token);
            }
            catch (Exception e) when (e is OperationCanceledException || e is IOException)
            {
                // The client went away or the server stops.
            }
        }

        /// <summary>
        /// Sends frame after frame at the pace of the stream, each stamped with its time (the
        /// present, or the archive's). H.264 or HEVC goes frame by frame from a key frame when played
        /// forward at normal speed or slower; faster or backward only key frames are sent. The
        /// archive skips the gaps in the recording and ends with the end-of-archive part, after
        /// which the connection stays open until the client closes it.
        /// </summary>
        private static async Task StreamAsync(Stream body, Channel channel, StreamSettings stream, bool h264, bool archive,
            DateTime start, double speed, bool forward, int fps, Action<byte[]> sound, CancellationToken token)
        {
            var frameByFrame = h264 && (!archive || forward && speed <= 1);
            var clock = start;
            var unit = -1;
            while (true)
            {
                var time = DateTime.UtcNow;
                if (archive)
                {
                    var recorded = channel.Archive.Seek(clock, forward, DateTime.UtcNow);
                    if (recorded == null)
                    {
                        await WriteEndOfArchiveAsync(body, clock, token);
                        await Task.Delay(Timeout.Infinite, token);
                        return;
                    }
                    if (recorded != clock)
                    {
                        unit = -1;
                    }
                    time = recorded.Value;
                }

                double mediaStep;
                if (h264)
                {
                    var units = stream.AccessUnits;
                    unit = frameByFrame && unit >= 0 ? (unit + 1) % units.Count : KeyFrameAt(units, stream.Fps, time);
                    var codec = stream.IsHevc ? "hevc" : "h264";
                    await WritePartAsync(body, units[unit].IsKeyFrame ? $"video, {codec}, i-frame" : $"video, {codec}, p-frame", units[unit].Data, time, token,
                        units[unit].CodecInitData);
                    mediaStep = frameByFrame ? 1 / stream.Fps : speed / fps;
                }
                else
                {
                    await WritePartAsync(body, "image/jpeg", PictureAt(channel.Jpegs, stream.Fps, time), time, token);
                    mediaStep = speed / fps;
                }
                if (sound != null)
                {
                    var samples = Tone(time, (int)Math.Round(SampleRate * mediaStep / speed));
                    await WritePartAsync(body, AudioType, samples, time, token);
                    sound(samples);
                }
                await Task.Delay(TimeSpan.FromSeconds(mediaStep / speed), token);
                clock = time.AddSeconds(forward ? mediaStep : -mediaStep);
            }
        }

        /// <summary>
        /// One JPEG picture after one part header, which the client cuts off at the first empty
        /// line. An archive moment must be recorded.
        /// </summary>
        private static async Task SendOneFrameAsync(HttpContext context, Channel channel, StreamSettings stream, bool archive, DateTime time)
        {
            if (archive && channel.Archive.Seek(time, true, DateTime.UtcNow) != time)
            {
                await Answer(context, 404, "No archive at that time");
                return;
            }
            var picture = PictureAt(channel.Jpegs, stream.Fps, time);
            var header = Encoding.ASCII.GetBytes(PartHeader("image/jpeg", picture.Length, time));
            await context.Response.Body.WriteAsync(header);
            await context.Response.Body.WriteAsync(picture);
        }

        /// <summary>
        /// Live: now, normal speed, forward. Archive: startTime (dd.MM.yyyy HH:mm:ss, UTC; the
        /// screenshot request puts a space before it), speed as an invariant factor, isForward.
        /// </summary>
        private static bool TryReadPlayback(IQueryCollection query, bool archive, out DateTime start, out double speed, out bool forward)
        {
            start = DateTime.UtcNow;
            speed = 1;
            forward = true;
            if (!archive)
            {
                return true;
            }
            if (!DateTime.TryParseExact(query["starttime"].ToString().Trim(), "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out start))
            {
                return false;
            }
            if (query.ContainsKey("speed") && !(double.TryParse(query["speed"], NumberStyles.Float, CultureInfo.InvariantCulture, out speed) && speed > 0))
            {
                return false;
            }
            return !query.ContainsKey("isforward") || bool.TryParse(query["isforward"], out forward);
        }

        private static byte[] PictureAt(List<byte[]> pictures, double fps, DateTime time)
        {
            return pictures[(int)(time.Ticks / (long)(TimeSpan.TicksPerSecond / fps) % pictures.Count)];
        }

        private static int KeyFrameAt(List<H264AccessUnit> units, double fps, DateTime time)
        {
            var index = (int)(time.Ticks / (long)(TimeSpan.TicksPerSecond / fps) % units.Count);
            while (index > 0 && !units[index].IsKeyFrame)
            {
                index--;
            }
            return index;
        }

        /// <summary>
        /// An H.265 key frame's parameter sets go in base64 on a CodecInitData line.
        /// </summary>
        private static string PartHeader(string contentType, int length, DateTime time, byte[] codecInitData = null)
        {
            var codecInit = codecInitData == null ? "" : $"CodecInitData: {Convert.ToBase64String(codecInitData)}\r\n";
            return $"--frame\r\nContent-Type: {contentType}\r\nContent-Length: {length}\r\nBinaryTimestamp: {time.ToBinary()}\r\n{codecInit}\r\n";
        }

        private static async Task WritePartAsync(Stream body, string contentType, byte[] payload, DateTime time, CancellationToken token,
            byte[] codecInitData = null)
        {
            await body.WriteAsync(Encoding.ASCII.GetBytes(PartHeader(contentType, payload.Length, time, codecInitData)), token);
            await body.WriteAsync(payload, token);
            await body.WriteAsync("\r\n"u8.ToArray(), token);
            await body.FlushAsync(token);
        }

        /// <summary>
        /// A text/html part whose timestamp line (before the content type, whole seconds) tells
        /// where the archive ended.
        /// </summary>
        private static async Task WriteEndOfArchiveAsync(Stream body, DateTime time, CancellationToken token)
        {
            var text = "End of archive"u8.ToArray();
            var header = $"--frame\r\ntimestamp: {time.ToString("dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture)}\r\n" +
                $"Content-Type: text/html\r\nContent-Length: {text.Length}\r\n\r\n";
            await body.WriteAsync(Encoding.ASCII.GetBytes(header), token);
            await body.WriteAsync(text, token);
            await body.WriteAsync("\r\n"u8.ToArray(), token);
            await body.FlushAsync(token);
        }

        /// <summary>
        /// G.711 µ-law samples of a steady tone from the given moment on; the phase follows the
        /// time, so consecutive parts join without a click.
        /// </summary>
        private static byte[] Tone(DateTime from, int count)
        {
            var first = from.Ticks / (TimeSpan.TicksPerSecond / SampleRate);
            var samples = new byte[count];
            for (var i = 0; i < count; i++)
            {
                var phase = (first + i) % SampleRate * ToneHz / SampleRate;
                samples[i] = MuLaw((short)(Math.Sin(2 * Math.PI * phase) * 8000));
            }
            return samples;
        }

        private static byte MuLaw(short pcm)
        {
            const int bias = 0x84;
            const int clip = 32635;
            var sign = (pcm >> 8) & 0x80;
            var magnitude = Math.Min(sign != 0 ? -pcm : pcm, clip) + bias;
            var exponent = 7;
            for (var mask = 0x4000; (magnitude & mask) == 0 && exponent > 0; mask >>= 1)
            {
                exponent--;
            }
            var mantissa = (magnitude >> (exponent + 3)) & 0x0F;
            return (byte)~(sign | (exponent << 4) | mantissa);
        }

        internal static async Task Answer(HttpContext context, int status, string text)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            await context.Response.WriteAsync(text);
        }
    }
}

/*
 * Checks how connection parameters turn into the URL that asks for a stream, and how H264Helper
 * reads the displayed size from an SPS. Request is the path every URL test takes: the parameters
 * pick their request type, write the URL for it, and the result is split into its path and a
 * parsed query, so each test compares plain strings. The SPS test writes its input field by field
 * with the nested BitWriter, then Sps escapes those bytes and frames them as a NAL unit before the
 * parser sees them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Common.Helpers;
using Core.Helpers.ConnectionParameters;
using Core.Helpers.Util;
using Xunit;

namespace Brirarel.Tests
{
    public class StreamRequestTests
    {
        /// <summary>
        /// A fixed id, so the expected query can name it as ChannelId.ToString().
        /// </summary>
        private static readonly Guid ChannelId = new Guid("3f2a4c1e-5b6d-4e7f-8a9b-0c1d2e3f4a5b");
        private static readonly ServerConnectionParams Internal = new ServerConnectionParams("http://127.0.0.1:8080", "root", "hash");
        /// <summary>
        /// Same address and password as Internal; the trailing true is what makes usertype come out
        /// as ActiveDirectory in the live test.
        /// </summary>
        private static readonly ServerConnectionParams Domain = new ServerConnectionParams("http://127.0.0.1:8080", "dom", "hash", true);

        // The server reads the path and the query the way HttpRequestParamsParser does (lowercase
        // names, unescaped values); the URL goes out as GetRequestType and GetQueryString make it.
        private static (string Path, Dictionary<string, string> Query) Request(ChannelConnectionParams connection)
        {
            // The request type the parameters choose decides the path, and the same object then
            // writes the whole URL for that type.
            string url = connection.GetQueryString(connection.GetRequestType());
            // AbsolutePath drops the scheme, host and port, so the path comparisons don't depend
            // on the server address.
            string path = new Uri(url).AbsolutePath;
            return (path, HttpRequestParamsParser.ParseQuery(url));
        }

        private static ChannelConnectionParams Live(ServerConnectionParams server, StreamType stream, VideoStreamFormat format,
            int width, int height, int fps, bool sound)
        {
            // Live requests use RealtimeVideo mode; the grid cell in the first test is built by
            // hand with ShowRealTime instead.
            return new ChannelConnectionParams(new ChannePlayingParams(ChannelId, VideoModeTypes.RealtimeVideo), server,
                new VideoPlayingParams(stream, format, new CustomSize(width, height), fps), new AudioPlayingParams(sound));
        }

        // Grid cells ask the server to transcode the substream to MJPEG at the cell size; fullscreen
        // H.264/HEVC streams are taken as they are, named as the configuration names them.
        [Fact]
        public void LiveRequestNamesChannelStreamSizeRateAndSound()
        {
            var cell = Request(new ChannelConnectionParams(new ChannePlayingParams(ChannelId, VideoModeTypes.ShowRealTime), Internal,
                new VideoPlayingParams(StreamType.Substream, VideoStreamFormat.VideoOnDemand, new CustomSize(320, 240), 4, RotationMode.NoRotation),
                new AudioPlayingParams(false)));
            Assert.Equal("/mobile", cell.Path);
            // The whole dictionary is compared, so any extra key fails it: with sound off neither
            // sound nor soundformat may appear, and Substream must go out named Alternative.
            Assert.Equal(new Dictionary<string, string>
            {
                ["channelid"] = ChannelId.ToString(), ["usertype"] = "Internal", ["resolutionx"] = "320",
                ["resolutiony"] = "240", ["fps"] = "4", ["streamtype"] = "Alternative"
            }, cell.Query);

            var main = Request(Live(Domain, StreamType.MainStream, VideoStreamFormat.H264, 1920, 1080, 10, true));
            Assert.Equal("/videodata", main.Path);
            Assert.Equal("ActiveDirectory", main.Query["usertype"]);
            Assert.Equal("Main", main.Query["streamtype"]);
            Assert.Equal("1920", main.Query["resolutionx"]);
            Assert.Equal("10", main.Query["fps"]);
            // Turning sound on adds two keys, the switch and its format, g711u here.
            Assert.Equal("on", main.Query["sound"]);
            Assert.Equal("g711u", main.Query["soundformat"]);

            Assert.Equal("/videodata", Request(Live(Internal, StreamType.Alternative, VideoStreamFormat.Hevc, 640, 360, 10, false)).Path);
            var transcoded = Request(Live(Internal, StreamType.Mobile, VideoStreamFormat.Mjpeg, 640, 360, 10, false));
            Assert.Equal("/mobile", transcoded.Path);
            // A Mobile MJPEG stream is named by the path alone, with no streamtype key.
            Assert.False(transcoded.Query.ContainsKey("streamtype"));
        }

        // The archive request carries the UTC start, the speed as an invariant factor and the
        // direction; sound is asked for only at normal speed.
        [Fact]
        public void ArchiveRequestCarriesStartSpeedDirectionAndSoundOnlyAtNormalSpeed()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("fa-IR"); // nor its decimal sign nor its calendar may reach the query
            try
            {
                // A fixed UTC time, so starttime can be checked to the second; the expected form
                // is day.month.year with 24-hour time.
                var start = new DateTime(2021, 3, 5, 14, 7, 9, DateTimeKind.Utc);
                (string Path, Dictionary<string, string> Query) Archive(ArchiveSpeedValue speed, bool forward) =>
                    Request(new ArchiveConnectionParams(new ChannePlayingParams(ChannelId, VideoModeTypes.Archive), Internal,
                        new VideoPlayingParams(StreamType.Mobile, VideoStreamFormat.MJPEG, new CustomSize(640, 480), 10),
                        new AudioPlayingParams(true), new ArchivePlayingParams(start, speed, forward)));

                var normal = Archive(ArchiveSpeedValue.Speed1, true);
                Assert.Equal("/mobile", normal.Path);
                // The direction goes out as True or False and Speed1 as a bare 1.
                Assert.Equal(new Dictionary<string, string>
                {
                    ["mode"] = "archive", ["starttime"] = "05.03.2021 14:07:09", ["speed"] = "1",
                    ["channelid"] = ChannelId.ToString(), ["usertype"] = "Internal", ["resolutionx"] = "640",
                    ["resolutiony"] = "480", ["fps"] = "10", ["isforward"] = "True", ["sound"] = "on", ["soundformat"] = "g711u"
                }, normal.Query);

                var slowBack = Archive(ArchiveSpeedValue.S0_25, false);
                Assert.Equal("0.25", slowBack.Query["speed"]);
                Assert.Equal("False", slowBack.Query["isforward"]);
                // At a quarter speed the sound keys are left out even though AudioPlayingParams
                // asks for sound.
                Assert.False(slowBack.Query.ContainsKey("sound"));
                // Fractional speeds use a period as decimal sign whatever the current culture, and
                // whole speeds carry no fraction: S16 gives 16.
                Assert.Equal("0.5", Archive(ArchiveSpeedValue.S0_6, true).Query["speed"]);
                Assert.Equal("16", Archive(ArchiveSpeedValue.S16, true).Query["speed"]);
            }
            finally
            {
                // CurrentCulture belongs to the running thread, so it is put back even when an
                // assertion throws, keeping fa-IR out of later tests.
                CultureInfo.CurrentCulture = culture;
            }
        }

        // Builds SPSs field by field (7.3.2.1.1), escapes them as an encoder does and reads the
        // displayed size back: a High 4:2:0 1080p stream with scaling lists and cropping, an
        // interlaced Baseline PAL stream, and a High 4:4:4 one whose crop unit is one sample.
        [Fact]
        public void GetSizeFromSpsReadsTheCroppedPictureSize()
        {
            // 120 macroblocks of 16 give 1920; 68 rows give 1088, and a bottom crop of 4 in 4:2:0
            // units of 2 lines trims 8, leaving 1080.
            var hd = H264Helper.GetSizeFromSps(Sps(profile: 100, chroma: 1, widthMbs: 120, heightMapUnits: 68, frameMbsOnly: true, crop: (0, 0, 0, 4)));
            Assert.Equal((1920, 1080), (hd.Width, hd.Height));

            // Profile 66 writes no chroma field, so 4:2:0 holds: 45 x 16 = 720 wide, less 4 + 4
            // units of 2 = 704; with frame_mbs_only off each map unit is two macroblock rows, 18 x
            // 32 = 576, less 1 + 1 units of 4 lines = 568.
            var pal = H264Helper.GetSizeFromSps(Sps(profile: 66, chroma: 1, widthMbs: 45, heightMapUnits: 18, frameMbsOnly: false, crop: (4, 4, 1, 1)));
            Assert.Equal((704, 568), (pal.Width, pal.Height));

            // In 4:4:4 the horizontal crop unit is one sample: 80 x 16 = 1280 less 6 gives 1274,
            // and 45 x 16 = 720 stays uncropped.
            var full = H264Helper.GetSizeFromSps(Sps(profile: 244, chroma: 3, widthMbs: 80, heightMapUnits: 45, frameMbsOnly: true, crop: (0, 6, 0, 0)));
            Assert.Equal((1274, 720), (full.Width, full.Height));
        }

        private static byte[] Sps(int profile, int chroma, int widthMbs, int heightMapUnits, bool frameMbsOnly,
            (int Left, int Right, int Top, int Bottom) crop)
        {
            var bits = new BitWriter();
            bits.Write(profile, 8);
            bits.Write(0, 8); // constraint flags
            bits.Write(40, 8); // level_idc
            bits.Ue(0); // seq_parameter_set_id
            if (profile != 66)
            {
                bits.Ue(chroma);
                if (chroma == 3)
                    bits.Write(0, 1); // separate_colour_plane_flag
                bits.Ue(0); // bit depths
                bits.Ue(0);
                bits.Write(0, 1);
                bits.Write(1, 1); // seq_scaling_matrix_present_flag
                // 4:4:4 carries twelve scaling-list flags and other formats eight; lists 0 to 5
                // are 4x4 and the rest 8x8, so list 7 needs 64 deltas.
                for (var i = 0; i < (chroma == 3 ? 12 : 8); i++)
                {
                    bool present = i == 0 || i == 7;
                    bits.Write(present ? 1 : 0, 1);
                    // From the starting scale of 8, a delta of -8 gives (8 - 8 + 256) % 256 = 0,
                    // which ends list 0 after one value.
                    if (i == 0)
                        bits.Se(-8); // next scale 0: the rest of the 4x4 list is not coded
                    else if (present)
                        for (var j = 0; j < 64; j++)
                            bits.Se(1); // a full 8x8 list
                }
            }
            bits.Ue(0); // log2_max_frame_num_minus4
            bits.Ue(1); // pic_order_cnt_type
            bits.Write(0, 1);
            bits.Se(-(1 << 23)); // offset_for_non_ref_pic: a long run of zero bits, escaped below
            bits.Se(0);
            bits.Ue(2); // num_ref_frames_in_pic_order_cnt_cycle
            bits.Se(1);
            bits.Se(-1);
            bits.Ue(1); // max_num_ref_frames
            bits.Write(0, 1);
            // Width and height are coded minus one, so 120 is written as 119.
            bits.Ue(widthMbs - 1);
            bits.Ue(heightMapUnits - 1);
            bits.Write(frameMbsOnly ? 1 : 0, 1);
            // Only a stream that may be coded as fields has this flag; the same zero
            // frame_mbs_only flag makes each height map unit two macroblock rows.
            if (!frameMbsOnly)
                bits.Write(1, 1); // mb_adaptive_frame_field_flag
            bits.Write(1, 1); // direct_8x8_inference_flag
            bits.Write(1, 1); // frame_cropping_flag
            bits.Ue(crop.Left);
            bits.Ue(crop.Right);
            bits.Ue(crop.Top);
            bits.Ue(crop.Bottom);
            bits.Write(0, 1); // vui_parameters_present_flag
            bits.Write(1, 1); // rbsp_stop_one_bit

            // A four-byte start code and the SPS NAL header 0x67, type 7, ahead of the escaped
            // payload.
            var nal = new List<byte> { 0, 0, 0, 1, 0x67 };
            int zeros = 0;
            foreach (byte b in bits.ToBytes())
            {
                // Two zero bytes followed by a byte of 0 to 3 would look like a start code or an
                // escape, so 3 goes in first and the count restarts; 00 00 01 becomes 00 00 03 01.
                if (zeros == 2 && b <= 3)
                {
                    nal.Add(3);
                    zeros = 0;
                }
                nal.Add(b);
                // Any non-zero byte restarts the count, so only consecutive zeros trigger an
                // escape.
                zeros = b == 0 ? zeros + 1 : 0;
            }
            nal.AddRange(new byte[] { 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80 }); // the PPS that follows in the frame
            return nal.ToArray();
        }

        /// <summary>
        /// Keeps bits most significant first and packs them into bytes only at the end, so fields
        /// of any width can follow one another.
        /// </summary>
        private class BitWriter
        {
            private readonly List<bool> _bits = new List<bool>();

            public void Write(long value, int count)
            {
                for (var i = count - 1; i >= 0; i--)
                    _bits.Add(((value >> i) & 1) == 1);
            }

            /// <summary>
            /// Exp-Golomb: the prefix has one zero fewer than value + 1 has bits; value 3 gives 4 =
            /// 100, written as 00 then 100.
            /// </summary>
            public void Ue(long value)
            {
                int length = 0;
                while ((value + 1) >> (length + 1) != 0)
                    length++;
                Write(0, length);
                Write(value + 1, length + 1);
            }

            /// <summary>
            /// Positive v maps to 2v - 1 and the rest to -2v, so 1 gives 1, -1 gives 2 and -8 gives
            /// 16.
            /// </summary>
            public void Se(long value) => Ue(value > 0 ? 2 * value - 1 : -2 * value);

            public byte[] ToBytes()
            {
                // Rounds up to whole bytes, so 10 bits take 2 bytes; the unused low bits of the
                // last byte stay zero.
                var bytes = new byte[(_bits.Count + 7) / 8];
                for (var i = 0; i < _bits.Count; i++)
                    if (_bits[i])
                        bytes[i / 8] |= (byte)(0x80 >> (i % 8));
                return bytes;
            }
        }
    }
}

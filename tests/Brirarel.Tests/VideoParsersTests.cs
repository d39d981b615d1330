using System.Collections.Generic;
using Common.Util;
using Core.Helpers.Util;
using Core.Helpers.Video.Hevc;
using Xunit;

namespace Brirarel.Tests
{
    public class VideoParsersTests
    {
        private static readonly byte[] StartCode = { 0, 0, 0, 1 };

        [Fact]
        public void NalUnitsFinderSplitsAnH264StreamAtEachStartCode()
        {
            var stream = new List<byte>();
            byte[][] units =
            {
                new byte[] { 0x67, 0x42, 0x00, 0x1E },  // SPS
                new byte[] { 0x68, 0xCE, 0x38 },        // PPS
                new byte[] { 0x65, 0x88, 0x84, 0x21 },  // IDR slice
            };
            stream.AddRange(new byte[] { 0xFF, 0xFF }); // bytes before the first start code are skipped
            foreach (var unit in units)
            {
                stream.AddRange(StartCode);
                stream.AddRange(unit);
            }

            var finder = new NalUnitsFinder(new ByteDataChunk(stream.ToArray()), StartCode);
            var found = new List<byte[]>();
            for (var chunk = finder.FindNextNalUnitOrNull(); chunk != null; chunk = finder.FindNextNalUnitOrNull())
                found.Add(chunk.GetDataBytesCopy());

            Assert.Equal(units.Length, found.Count);
            for (var i = 0; i < units.Length; i++)
            {
                var expected = new List<byte>(StartCode);
                expected.AddRange(units[i]);
                Assert.Equal(expected.ToArray(), found[i]);
            }
        }

        [Fact]
        public void HevcSpsGivesTheCodedFrameSize()
        {
            var sps = BuildSps(1920, 1088);

            var size = HevcFrameResolutionParser.ParseFrameResolutionFromSps(new ByteDataChunk(sps, 3, sps.Length - 3));

            Assert.Equal(1920, size.Width);
            Assert.Equal(1088, size.Height);

            // Two sub-layers, the second with its profile and without its level: the profile flag
            // comes first, so its 88 profile bits are read and the size after them is right.
            var layered = BuildSps(1280, 720, true);
            size = HevcFrameResolutionParser.ParseFrameResolutionFromSps(new ByteDataChunk(layered, 3, layered.Length - 3));
            Assert.Equal((1280, 720), (size.Width, size.Height));
        }

        /// <summary>
        /// An H.265 SPS NAL unit (header type 33) for one sub-layer, Main profile, 4:2:0, 8 bits,
        /// 64-sample coding tree blocks, a conformance window, with emulation prevention bytes,
        /// behind three bytes of other data; or for two sub-layers, the second with its profile only.
        /// </summary>
        private static byte[] BuildSps(int width, int height, bool twoSubLayers = false)
        {
            var bits = new BitWriter();
            bits.Put(0, 4);          // sps_video_parameter_set_id
            bits.Put(twoSubLayers ? 1 : 0, 3); // sps_max_sub_layers_minus1
            bits.Put(1, 1);          // sps_temporal_id_nesting_flag
            bits.Put(0, 2); bits.Put(0, 1); bits.Put(1, 5);  // profile space, tier, profile_idc
            bits.Put(0x60000000, 32); // compatibility flags 1 and 2
            bits.Put(0b1001, 4);     // progressive, interlaced, non-packed, frame-only
            bits.Put(0, 22); bits.Put(0, 22); // 44 reserved bits
            bits.Put(93, 8);         // general_level_idc
            if (twoSubLayers)
            {
                bits.Put(0b10, 2);   // sub_layer_profile_present_flag, sub_layer_level_present_flag
                bits.Put(0, 14);     // the flag pairs up to eight sub-layers
                bits.Put(1, 8); bits.Put(0, 80); // the sub-layer's profile fields
            }
            bits.Ue(0);              // sps_seq_parameter_set_id
            bits.Ue(1);              // chroma_format_idc
            bits.Ue(width);
            bits.Ue(height);
            bits.Put(1, 1);          // conformance_window_flag
            bits.Ue(0); bits.Ue(0); bits.Ue(0); bits.Ue(4);
            bits.Ue(0); bits.Ue(0);  // bit depths - 8
            bits.Ue(4);              // log2_max_pic_order_cnt_lsb_minus4
            bits.Put(1, 1);          // sub_layer_ordering_info_present_flag
            for (var i = twoSubLayers ? 0 : 1; i < 2; i++)
            {
                bits.Ue(4); bits.Ue(0); bits.Ue(0);
            }
            bits.Ue(0);              // log2_min_luma_coding_block_size_minus3
            bits.Ue(3);              // log2_diff_max_min_luma_coding_block_size
            bits.Put(1, 1);          // rbsp stop bit

            var nal = new List<byte> { 0xAA, 0xBB, 0xCC, 33 << 1, 0x01 };
            var zeros = 0;
            foreach (var b in bits.Bytes())
            {
                if (zeros == 2 && b <= 3)
                {
                    nal.Add(3);
                    zeros = 0;
                }
                nal.Add(b);
                zeros = b == 0 ? zeros + 1 : 0;
            }
            return nal.ToArray();
        }

        private class BitWriter
        {
            private readonly List<bool> _bits = new List<bool>();

            public void Put(long value, int count)
            {
                for (var i = count - 1; i >= 0; i--)
                    _bits.Add(((value >> i) & 1) != 0);
            }

            public void Ue(int value)
            {
                var length = 0;
                while ((value + 1) >> (length + 1) != 0) length++;
                Put(0, length);
                Put(value + 1, length + 1);
            }

            public IEnumerable<byte> Bytes()
            {
                for (var i = 0; i < _bits.Count; i += 8)
                {
                    byte b = 0;
                    for (var j = 0; j < 8; j++)
                        b = (byte) ((b << 1) | (i + j < _bits.Count && _bits[i + j] ? 1 : 0));
                    yield return b;
                }
            }
        }
    }
}

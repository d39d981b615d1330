using System;
using System.Collections.Generic;
using Common.Util;

namespace Core.Helpers.Util
{
    /// <summary>
    /// Reads the picture size from an H.264 sequence parameter set (ITU-T H.264, 7.3.2.1.1).
    /// </summary>
    public static class H264SpsHelper
    {
        private const int SpsNalUnitType = 7;

        /// <summary>
        /// Profiles whose SPS carries chroma_format_idc, bit depths and scaling lists.
        /// </summary>
        private static readonly HashSet<int> HighProfiles = new HashSet<int>
        {
            100, 110, 122, 244, 44, 83, 86, 118, 128, 138, 139, 134, 135
        };

        /// <summary>
        /// Takes the SPS NAL unit with or without its start code and one-byte header; bytes after
        /// it (the next start code and further units) are not read. The size is the cropped one,
        /// the picture as displayed.
        /// </summary>
        public static H264SpsInfo Read(byte[] sps)
        {
            var reader = new BitStreamReader(ToRbsp(sps, FindPayloadStart(sps)));

            int profileIdc = reader.ReadU8();
            // constraint_set0..5 flags, reserved_zero_2bits, level_idc
            reader.ReadU8();
            reader.ReadU8();
            reader.ReadUe(); // seq_parameter_set_id

            int chromaFormatIdc = 1;
            bool separateColourPlane = false;
            if (HighProfiles.Contains(profileIdc))
            {
                chromaFormatIdc = reader.ReadUe();
                if (chromaFormatIdc == 3)
                {
                    separateColourPlane = reader.ReadU1() == 1;
                }

                reader.ReadUe(); // bit_depth_luma_minus8
                reader.ReadUe(); // bit_depth_chroma_minus8
                reader.ReadU1(); // qpprime_y_zero_transform_bypass_flag
                if (reader.ReadU1() == 1) // seq_scaling_matrix_present_flag
                {
                    int listsCount = chromaFormatIdc != 3 ? 8 : 12;
                    for (int i = 0; i < listsCount; i++)
                    {
                        if (reader.ReadU1() == 1) // seq_scaling_list_present_flag[i]
                        {
                            SkipScalingList(reader, i < 6 ? 16 : 64);
                        }
                    }
                }
            }

            reader.ReadUe(); // log2_max_frame_num_minus4
            int picOrderCntType = reader.ReadUe();
            if (picOrderCntType == 0)
            {
                reader.ReadUe(); // log2_max_pic_order_cnt_lsb_minus4
            }
            else if (picOrderCntType == 1)
            {
                reader.ReadU1(); // delta_pic_order_always_zero_flag
                reader.ReadSe(); // offset_for_non_ref_pic
                reader.ReadSe(); // offset_for_top_to_bottom_field
                int refFramesInCycle = reader.ReadUe();
                for (int i = 0; i < refFramesInCycle; i++)
                {
                    reader.ReadSe(); // offset_for_ref_frame[i]
                }
            }

            reader.ReadUe(); // max_num_ref_frames
            reader.ReadU1(); // gaps_in_frame_num_value_allowed_flag
            int picWidthInMbs = reader.ReadUe() + 1;
            int picHeightInMapUnits = reader.ReadUe() + 1;
            int frameMbsOnly = reader.ReadU1();
            if (frameMbsOnly == 0)
            {
                reader.ReadU1(); // mb_adaptive_frame_field_flag
            }

            reader.ReadU1(); // direct_8x8_inference_flag
            int cropLeft = 0, cropRight = 0, cropTop = 0, cropBottom = 0;
            if (reader.ReadU1() == 1) // frame_cropping_flag
            {
                cropLeft = reader.ReadUe();
                cropRight = reader.ReadUe();
                cropTop = reader.ReadUe();
                cropBottom = reader.ReadUe();
            }

            // Crop offsets count in chroma samples (7.4.2.1.1): 2 luma columns and 2 rows for 4:2:0,
            // 2 columns and 1 row for 4:2:2, 1 and 1 for 4:4:4 and monochrome; a field-coded
            // picture (frame_mbs_only_flag = 0) doubles the rows, and its map units are
            // macroblock pairs.
            int chromaArrayType = separateColourPlane ? 0 : chromaFormatIdc;
            int cropUnitX = chromaArrayType == 1 || chromaArrayType == 2 ? 2 : 1;
            int cropUnitY = (chromaArrayType == 1 ? 2 : 1) * (2 - frameMbsOnly);

            return new H264SpsInfo(
                picWidthInMbs * 16 - cropUnitX * (cropLeft + cropRight),
                (2 - frameMbsOnly) * picHeightInMapUnits * 16 - cropUnitY * (cropTop + cropBottom));
        }

        /// <summary>
        /// Index of the first SPS byte (profile_idc) after any start code and the NAL header.
        /// </summary>
        private static int FindPayloadStart(byte[] sps)
        {
            int position = 0;
            while (position < sps.Length && sps[position] == 0)
            {
                position++;
            }

            if (position >= 2 && position < sps.Length && sps[position] == 1)
            {
                position++;
            }
            else
            {
                position = 0;
            }

            // A header byte is told apart by its zero forbidden bit and type 7; no profile_idc
            // value looks like that.
            if (position < sps.Length && (sps[position] & 0x80) == 0 && (sps[position] & 0x1F) == SpsNalUnitType)
            {
                position++;
            }

            return position;
        }

        /// <summary>
        /// Drops the emulation prevention bytes (0x03 after two zero bytes) and stops at the next
        /// start code, which the escaping keeps out of a NAL unit.
        /// </summary>
        private static byte[] ToRbsp(byte[] nal, int start)
        {
            var rbsp = new List<byte>(nal.Length - start);
            int zeros = 0;
            for (int i = start; i < nal.Length; i++)
            {
                byte b = nal[i];
                if (zeros >= 2 && b <= 3)
                {
                    if (b != 3)
                    {
                        break;
                    }

                    zeros = 0;
                    continue;
                }

                rbsp.Add(b);
                zeros = b == 0 ? zeros + 1 : 0;
            }

            return rbsp.ToArray();
        }

        /// <summary>
        /// scaling_list() (7.3.2.1.1.1): delta_scale values until a next scale of 0 repeats the
        /// last one for the rest of the list.
        /// </summary>
        private static void SkipScalingList(BitStreamReader reader, int size)
        {
            int lastScale = 8;
            int nextScale = 8;
            for (int j = 0; j < size; j++)
            {
                if (nextScale != 0)
                {
                    int deltaScale = reader.ReadSe();
                    nextScale = (lastScale + deltaScale + 256) % 256;
                }

                lastScale = nextScale == 0 ? lastScale : nextScale;
            }
        }
    }

    /// <summary>
    /// Picture size read from an SPS, in luma samples.
    /// </summary>
    public class H264SpsInfo
    {
        public H264SpsInfo(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }
}

/*
 * Collects H.264 SPS and PPS parameter sets and turns them into a decoder MediaFormat. A format is
 * raised only when an incoming set differs from the stored one of its kind and both kinds are
 * present, so repeated identical sets do nothing. The frame size is parsed from the SPS, and the
 * two sets are concatenated into "csd-0" codec-specific data. Clear forgets both, so the next
 * complete pair raises a format again.
 */
using System;
using System.Drawing;
using Android.Media;
using Common.Util;
using Core.Helpers.Util;

namespace Brirarel.Util.H264
{
    public class H264InitInfo
    {
        public Action<MediaFormat, Size> MediaFormatCreated;
        private ByteDataChunk _pps;
        private ByteDataChunk _sps;

        public void Clear()
        {
            _sps = null;
            _pps = null;
        }

        public void ProcessInitData(H264NalUnit nalUnit)
        {
            // IsInitDataChange runs first and stores the new set, so an SPS that arrives alone is
            // kept until its PPS comes.
            if (!IsInitDataChange(nalUnit) || !IsConfigInfoReceived())
                return;

            var sizePoint = H264Helper.GetSizeFromSps(_sps.Buffer);
            var frameSize = new Size(sizePoint.Width, sizePoint.Height);

            var mediaFormat = CreateMediaFormat(frameSize);

            RaiseMediaFormatCreated(mediaFormat, frameSize);
        }

        private bool IsInitDataChange(H264NalUnit newInitNalUnit)
        {
            var dataChank = newInitNalUnit.DataChank;
            var type = newInitNalUnit.Type;
            // Any type other than SPS is treated as PPS. In H264DecoderHelper this method is
            // reached only for types that H264Helper.IsInitInfo accepts.
            var oldDataChank = type == NalUnitType.ParamsSetSps ? _sps : _pps;

            if (oldDataChank != null && ByteDataChunk.IsByteDataChankEqals(oldDataChank, dataChank))
                return false;

            if (type == NalUnitType.ParamsSetSps)
                _sps = dataChank;
            else
                _pps = dataChank;

            return true;
        }

        private bool IsConfigInfoReceived()
        {
            return _pps != null && _sps != null;
        }

        private MediaFormat CreateMediaFormat(Size frameSize)
        {
            var format = MediaFormat.CreateVideoFormat("video/avc", frameSize.Width, frameSize.Height);
            var initData = DataHelper.ConcatByteDataChunks(_sps, _pps);
            // SPS first, then PPS, set as a single codec-specific data entry.
            format.SetByteBuffer("csd-0", Java.Nio.ByteBuffer.Wrap(initData.Buffer));
            return format;
        }

        private void RaiseMediaFormatCreated(MediaFormat mediaFormat, Size frameSize)
        {
            MediaFormatCreated?.Invoke(mediaFormat, frameSize);
        }
    }
}

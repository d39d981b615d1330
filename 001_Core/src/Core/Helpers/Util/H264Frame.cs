/*
 * Builds an H264 frame that splits its data into NAL units during construction.
 */
using System;
using System.Collections.Generic;

using Common.Util;

namespace Core.Helpers.Util
{
    public class H264Frame : global::Common.Helpers.RawFrame
    {
        const int MarkerSize = 4;

        public readonly List<H264NalUnit> NalUnits = new List<H264NalUnit>(10);

        public H264Frame(ByteDataChunk data, string contentType, DateTime timeStamp, DateTime receivedTime)
            : base(data, contentType, timeStamp, receivedTime)
        {
            DataHelper.SplitDataOnNalUnits(this.AddNalUnitToList, this.Data);
        }

        /// <summary>
        /// The type comes from the byte after the 4-byte start marker; a null buffer or a unit
        /// under 5 bytes has no such byte and is typed Unknow. Every unit shares the frame's
        /// timestamp.
        /// </summary>
        private void AddNalUnitToList(byte[] buffer, int off, int len)
        {
            var nalUnitType = buffer == null || len < 5 ? NalUnitType.Unknow : H264Helper.GetNalUnitType(buffer[off + MarkerSize]);
            NalUnits.Add(new H264NalUnit(nalUnitType, new ByteDataChunk(buffer, off, len), TimeStamp));
        }
    }
}

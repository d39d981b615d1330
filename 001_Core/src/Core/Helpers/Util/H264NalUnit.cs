/*
 * Holds one NAL unit's type, bytes and timestamp, with a null-object subclass for when there is no
 * unit.
 */
using System;
using Common.Util;

namespace Core.Helpers.Util
{
    public class H264NalUnit
    {
        public readonly DateTime TimeStamp;

        private readonly NalUnitType _type;
        private readonly ByteDataChunk _byteDataChank;

        public virtual bool IsNull
        {
            get { return false; }
        }

        public Guid ReceiverId { get; set; }

        public H264NalUnit(NalUnitType type, ByteDataChunk dataChank, DateTime timeStamp)
        {
            // Rejecting null keeps DataChank non-null for every instance, including the null
            // object.
            if (dataChank == null)
            {
                throw new ArgumentNullException("H264NalUnit.Data");
            }

            this.TimeStamp = timeStamp;

            this._type = type;
            this._byteDataChank = dataChank;
        }

        public NalUnitType Type
        {
            get { return this._type; }
        }

        public ByteDataChunk DataChank
        {
            get { return this._byteDataChank; }
        }
    }

    /// <summary>
    /// Represents a missing unit with type Empty, an empty chunk and a MinValue timestamp; callers
    /// test IsNull instead of comparing with null.
    /// </summary>
    public class NullH264NalUnit : H264NalUnit
    {
        public NullH264NalUnit() 
            : base(NalUnitType.Empty, new ByteDataChunk(), DateTime.MinValue)
        {
        }

        public override bool IsNull
        {
            get { return true; }
        }
    }
}

/*
 * Exceptions thrown by H264Decoder when its codec fails to start: one for a frame larger than the
 * codec's maximum size, one for every other start failure.
 */
using System;

namespace Brirarel.Util.H264
{
    public class UnsupportedDecodingModeException : Exception
    {
        public UnsupportedDecodingModeException(string message) : base(message)
        {
        }
    }

    public class H264DecoderException : Exception
    {
        public H264DecoderException(string message) : base(message)
        {
        }
    }
}

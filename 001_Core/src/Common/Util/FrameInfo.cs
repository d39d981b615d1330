/*
 * Frame data holders. FrameInfo carries a byte buffer with its timestamps and content type and can
 * tell whether the frame stands alone. AudioFrameInfo parses a comma-separated content type string
 * into an audio format and stream parameters.
 */
using System;
using Common.Helpers;

namespace Common.Util
{
    public class FrameInfo : IReferencedData, IDisposable
    {
        #region ctor

        public FrameInfo()
        {
        }

        #endregion ctor

        public byte[] Frame;
        public DateTime TimeStamp;
        public bool EndOfArchive;

        public bool IsIndependantFrame()
        {
            // The I-frame check is case-sensitive, and ContentType must not be null.
            return EndOfArchive || ContentType == "image/jpeg" || ContentType.Contains("I-frame");
        }

        public DateTime Received = DateTime.UtcNow;
        public string ContentType = "";
        public Guid QueryId;

        public void Dispose()
        {
        }

        public IReferencedData CreateReferencedCopy()
        {
            // Shallow copy: the new object refers to the same Frame array, so a change to the
            // bytes through one object is seen through the other.
            return new FrameInfo
            {
                Frame = Frame,
                TimeStamp = TimeStamp,
                EndOfArchive = EndOfArchive,
                Received = Received,
                ContentType = ContentType,
                QueryId = QueryId
            };
        }
    }

    public class AudioFrameInfo : FrameInfo
    {
        public AudioFormat AudioFormat;

        public readonly string FullTypeString;
        public readonly int Channels;
        public readonly int SamplesPerSec;
        public readonly int Bitrate;
        public readonly int BitsPerSample;
        public readonly GBitOrder BitOrder;
        

        public AudioFrameInfo(RawFrame frame) :
            this(frame.Data.Buffer, frame.ReceivedTime, frame.ContentType)
        {
        }

        public AudioFrameInfo(byte[] data, DateTime timeStamp, string contentType)
        {
            this.Frame = data;
            this.TimeStamp = timeStamp;
            this.FullTypeString = contentType;

            // Keeps the first five characters as the short type; a content type shorter than five
            // characters throws.
            this.ContentType = contentType.Substring(0, 5);
            string mediaTypeStr = "MediaType=";
            int mediaTypeIx = this.FullTypeString.IndexOf(mediaTypeStr, StringComparison.OrdinalIgnoreCase) + mediaTypeStr.Length;
            // IndexOf gives -1 when the marker is missing, so the sum is one less than the marker
            // length, and the G711 defaults below are used.
            if (mediaTypeIx <= mediaTypeStr.Length)
            {
                // audio, g711u
                this.BitsPerSample = 8;
                this.SamplesPerSec = 8000;
                this.Channels = 1;
                AudioFormat = AudioFormat.G711U;
                return;
            }

            // The format name runs from just after the marker to the next comma or to the end of
            // the string. Example: for "audio, MediaType=g711u, channels=2" the name is g711u,
            // which parses as G711U ignoring case, and the loop below sets Channels to 2.
            int commaIx = this.FullTypeString.IndexOf(',', mediaTypeIx);
            if (commaIx < 0) commaIx = this.FullTypeString.Length;
            if (!Enum.TryParse(this.FullTypeString.Substring(mediaTypeIx, commaIx - mediaTypeIx).Trim(), true, out AudioFormat))
            {
                AudioFormat = AudioFormat.Unknown;
            }

            var arr = this.FullTypeString.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
            // Only recognized keys are applied. A key that is absent leaves its field at zero; the
            // defaults apply only when a present value fails to parse. With several equals signs,
            // only the text between the first and second is used.
            foreach (var kv in arr)
            {
                if (!kv.Contains("=")) continue;
                var split = kv.Split('=');
                switch (split[0].Trim().ToLowerInvariant())
                {
                    case "bitrate":
                        TryParseInt(split[1], 24000, out this.Bitrate);
                        break;
                    case "channels":
                        TryParseInt(split[1], 1, out this.Channels);
                        break;
                    case "bitspersample":
                        TryParseInt(split[1], 16, out this.BitsPerSample);
                        break;
                    case "samplespersecond":
                        TryParseInt(split[1], 16000, out this.SamplesPerSec);
                        break;
                    case "bitorder":
                        // Parsed as written, case-sensitive and untrimmed; a failure gives
                        // LittleEndian.
                        if (!Enum.TryParse(split[1], out this.BitOrder))
                        {
                            BitOrder = GBitOrder.LittleEndian;
                        }
                        break;
                }
            }
        }

        private static void TryParseInt(string value, int defaultValue, out int result)
        {
            if (!int.TryParse(value.Trim(), out result))
            {
                result = defaultValue;
            }
        }
    }
}

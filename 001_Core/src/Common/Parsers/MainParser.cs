/*
 * Splits a byte stream into payloads, each preceded by a text header of CRLF-terminated lines.
 * GetNextData is the entry point: once more than MinReceivedBytes unread bytes are buffered, it
 * calls ReadHeader. ReadHeader stores the length (Content-Length or DataLen), Content-Type,
 * CodecInitData, timestamp, boundary and BinaryTimestamp values in fields, and stops at a blank
 * line that follows a positive length. GetNextData then copies exactly ContentLength bytes out,
 * compacting and refilling the inherited buffer through UpdateBuffer as needed. The header fields
 * hold the latest parsed header until the next one overwrites them.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Core.Helpers.Parsers;

namespace Common.Parsers
{
    internal class MainParser : GeneralParser
    {
        private readonly Encoding _dataEncoding;

        /// <summary>
        /// True once ReadHeader has parsed a complete header whose payload has not yet been
        /// returned; GetNextData clears it after copying that payload.
        /// </summary>
        private bool   hasHeader;
        private string contentType;
        /// <summary>
        /// Payload size from the last length line; -1 means no complete header is known.
        /// </summary>
        private int    contentLength;

        /// <summary>
        /// Date-time text from the latest timestamp or boundary line; it stops changing once
        /// EndArchive is set.
        /// </summary>
        public string FrameTimeStamp;
        public string BinaryFrameTimestamp;
        /// <summary>
        /// Set when a header carries content-type text/html and never cleared here, so later
        /// timestamp lines are ignored.
        /// </summary>
        public bool EndArchive;

        /// <summary>
        /// Создаёт объект для извлечения данных из входного потока.
        /// </summary>
        /// <param name="stream">Входной поток.</param>
        /// <param name="dataEncoding">Кодировка заголовка</param>
        public MainParser(Stream stream, Encoding dataEncoding)
            : base(stream)
        {
            FrameTimeStamp = String.Empty;
            BinaryFrameTimestamp = string.Empty;
            _dataEncoding = dataEncoding;
            // A header is only attempted when more unread bytes than this are buffered; the length
            // of "Content-Length" is 14.
            MinReceivedBytes = "Content-Length".Length;

            hasHeader = false;
            contentLength = -1;
            contentType = string.Empty;
        }
       
        public int ContentLength
        {
            get { return contentLength; }
        }

        public string ContentType
        {
            get { return contentType.ToLower(); }
        }

        /// <summary>
        /// Base64-decoded value of the latest CodecInitData line, or null if the last header
        /// attempt had none, since ReadHeader resets it each time.
        /// </summary>
        public byte[] CodecInitDataBytes { get; private set; }

        /// <summary>
        /// Парсит заголовок.
        /// </summary>
        /// <returns>
        /// True - заголовок есть  и получен полностью с начала потока. False - иначе.
        /// </returns>
        private bool ReadHeader()
        {
            bool   parserFinished = false;
            // pos and next walk adjacent byte pairs from the read position; hdrStartPos marks
            // where the current header line begins.
            int    pos = currentPos, hdrStartPos = pos, next = pos + 1;
            
            CodecInitDataBytes = null;
            while(!parserFinished && next < dataSize)
            {
                // A CR LF pair ends a line; the line text excludes both bytes, and the next line
                // starts right after the LF.
                if (buffer[pos] == 0x0d && buffer[next] == 0x0a)
                {
                    var line = _dataEncoding.GetString(buffer, hdrStartPos, pos - hdrStartPos);
                    hdrStartPos = next + 1;
                    var caseKeptLine = line;
                    // Keys are matched on the lowercased copy; caseKeptLine keeps the original
                    // text for values where case matters.
                    line = line.ToLower();

                    if (line.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                    {
                        var match = Regex.Match(line, "\\d+");
                        if (match != Match.Empty)
                            contentLength = Int32.Parse(match.Value);
                    }
                    // DataLen is a second length key; if both keys appear, the later line wins.
                    // The first digit run is taken, so "DataLen: 1024" gives 1024.
                    if (line.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                    {
                        var match = Regex.Match(line, "\\d+");
                        if (match != Match.Empty)
                            contentLength = Int32.Parse(match.Value);
                    }
                    if (line.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                    {
                        string[] contentTypeString = line.Split(':');
                        if (contentTypeString.Length > 1)
                            contentType = contentTypeString[1].Trim();
                        // The value after the first colon is already lowercased, so "Content-Type:
                        // TEXT/HTML" also marks the archive end.
                        if (contentType == "text/html")
                        {
                            EndArchive = true;
                        }
                    }
                    if (line.StartsWith("CodecInitData", StringComparison.OrdinalIgnoreCase))
                    {
                        // Base64 is case-sensitive, so the value is taken from the line before
                        // lowercasing.
                        string[] codecInitDataString = caseKeptLine.Split(':');
                        if (codecInitDataString.Length > 1)
                        {
                            var codecInitData = codecInitDataString[1].Trim();
                            CodecInitDataBytes = Convert.FromBase64String(codecInitData);
                        }
                    }
                    if (line.StartsWith("timestamp", StringComparison.OrdinalIgnoreCase))
                    {
                        // The pattern is three digit groups joined by any character, a space, then
                        // time fields and a fraction; with no match the field becomes an empty
                        // string.
                        var match = Regex.Match(line, "\\d*.\\d*.\\d* \\d*:\\d*:\\d*.\\d*");
                        if(!EndArchive)
                            FrameTimeStamp = match.ToString();
                    }
                    if (line.StartsWith("boundary", StringComparison.OrdinalIgnoreCase))
                    {
                        var match = Regex.Match(line, "\\d*.\\d*.\\d* \\d*:\\d*:\\d*.\\d*");
                        if (!EndArchive)
                            FrameTimeStamp = match.ToString();
                    }
                    if (line.StartsWith("BinaryTimestamp", StringComparison.OrdinalIgnoreCase))
                    {
                        string[] timeStampBinaryString = line.Split(':');
                        if (timeStampBinaryString.Length > 1)
                            BinaryFrameTimestamp = timeStampBinaryString[1].Trim();
                    }
                    // Only an empty line after a positive length ends the header, so a blank line
                    // before Content-Length is passed over and scanning continues.
                    parserFinished = line == "" && contentLength > 0;
                }
                pos = next; 
                ++next;
            }
            
            // An incomplete header leaves currentPos unchanged, so the next attempt re-parses it
            // from its start once more bytes arrive; the partial length is discarded.
            if (!parserFinished)
            {
                contentLength = -1;
            }
            else
            {
                // next points just past the blank line's LF, at the first payload byte. For
                // "Content-Length: 5\r\n\r\n" followed by five bytes, those five bytes are what
                // GetNextData copies.
                currentPos = next;
                tailSize = dataSize - currentPos;
            }
   
            return parserFinished;
        }

        public override byte[] GetNextData()
        {
            byte[] currentData = null;
            // Length and type are cleared at the start of every call, so the checks below use only
            // a header found in this call.
            contentLength = -1;
            contentType = string.Empty;
            while (currentData == null)
            {
                // Проверяем, есть ли уже нужное количество данных в буфере.
                if (tailSize >= contentLength && hasHeader)
                {
                    // Copies the payload out and advances past it, leaving any following header
                    // bytes for the next call.
                    currentData = new byte[contentLength];
                    Buffer.BlockCopy(buffer, currentPos, currentData, 0, contentLength);
                    currentPos += contentLength;
                    tailSize = dataSize - currentPos;
                    hasHeader = false;
                    return currentData;
                }
                else
                {
                    // Считываем заголовок.
                    if (tailSize > MinReceivedBytes && !hasHeader)
                        hasHeader = ReadHeader();
                    // Считываем данные.
                    if (!hasHeader || tailSize < contentLength)
                    {
                        // В буфере не хватает места для templateBufferSize байт, очистим его.
                        if (buffSize - dataSize < maxRead)
                        {
                            // When free space is below maxRead, the unread tail moves to the
                            // buffer start. With currentPos 70 and tailSize 20, bytes 70..89 move
                            // to 0..19 and dataSize becomes 20.
                            if (tailSize != 0 && currentPos != 0)
                            {
                                if (tailSize + currentPos <= buffer.Length)
                                {
                                    Buffer.BlockCopy(buffer, currentPos, buffer, 0, tailSize);
                                }
                                else
                                {
                                    throw new Exception($"Ошибка: {tailSize} + {currentPos} > {buffer.Length}");
                                }
                            }
                            // When the tail is empty nothing is copied; resetting both positions
                            // frees the whole buffer.
                            currentPos = 0;
                            dataSize = tailSize;
                        }
                        // A read of zero bytes ends with null, abandoning any partial header or
                        // payload still in the buffer.
                        if (UpdateBuffer(maxRead) == 0)
                            return null;
                    }
                }
            }
            return currentData;
        }
    }
}

using System;
using System.Globalization;
using System.Threading.Tasks;
using Core.Helpers.ConnectionParameters;
using Core.Helpers.Logging;
using Core.Helpers.Network;

namespace Core.Helpers.Cache
{
    /// <summary>
    /// Fetches one camera frame over HTTP and strips the response header, so that only the bytes
    /// after the header are returned.
    /// </summary>
    public class FrameLoader
    {
        private readonly ILogger _logger;
        private readonly IHttpClient _httpClient;

        public FrameLoader(IHttpClient httpClient, ILogger logger)
        {
            _httpClient = httpClient;
            _logger = logger;
        }

        /// <summary>
        /// Builds the one-frame URL, adds archive mode when a time is given, then fetches the
        /// frame. Any exception is logged and turned into null, so callers must handle a null
        /// result.
        /// </summary>
        public async Task<byte[]> RequestFrame(ServerConnectionParams connectionParams, Guid cameraId, int height = 30, int width = 30, DateTime? archiveTime = null)
        {
            try
            {
                var url = CreateOneFrameRequestUrl(connectionParams, cameraId, height, width);
                // The archive time is written with the invariant culture as day.month.year
                // hour:minute:second, using a 24-hour clock.
                if (archiveTime != null)
                    url += $"&mode=archive&startTime={archiveTime.Value.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture)}";
                return await ReceiveVideoFrameAsync(connectionParams, url);
            }
            catch (Exception e)
            {
                _logger.LogError(e,"63ABCABE-BDE2-48AF-B2DF-D1780C4AB922", "error while trying to frame image source", false);
                return null;
            }
        }

        /// <summary>
        /// User, password and user type are URL-escaped, and a null value becomes an empty string.
        /// Url is prepended unchanged before "/mobile". Width goes to resolutionx and height to
        /// resolutiony.
        /// </summary>
        public string CreateOneFrameRequestUrl(ServerConnectionParams connectionParams, Guid cameraGuid, int height = 30, int width = 30)
        {
            string login = Uri.EscapeDataString(connectionParams.User ?? string.Empty);
            string pass = Uri.EscapeDataString(connectionParams.Password ?? string.Empty);
            string userType = Uri.EscapeDataString(connectionParams.GetUserType() ?? string.Empty);
            var url = connectionParams.Url + "/mobile?login=" + login + "&password=" + pass +
                      $"&resolutionx={width}" +
                      $"&resolutiony={height}" +
                      $"&channelid={cameraGuid}" +
                      "&usertype=" + userType +
                      "&oneframeonly=true";
            return url;
        }

        public async Task<byte[]> ReceiveVideoFrameAsync(ServerConnectionParams server, string url)
        {
            try
            {
                // The credentials and the Active Directory flag go to the HTTP client along with
                // the URL.
                var data = await _httpClient.GetDataAsync(url, server.User, server.Password, server.UseActiveDirectory);
                if (data == null)
                {
                    return null;
                }

                // A null body returns null above. Any other body has its header stripped before it
                // is returned.
                return RemoveHeaderFromFrame(data);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "FC470A7A-8B0C-463A-AB17-43112437EE8D", "error while trying to get frame bytes", false);
                return null;
            }
        }

        /// <summary>
        /// Returns a copy of the bytes that follow the first CR LF CR LF sequence.
        /// </summary>
        private byte[] RemoveHeaderFromFrame(byte[] initialFrame)
        {
            var doubleNewLineAsciiDigits = System.Text.Encoding.ASCII.GetBytes("\r\n\r\n");
            var headerLength = 0;
            var found = false;
            for (var i = 0; i < initialFrame.Length; i++)
            {
                if (initialFrame[i] == doubleNewLineAsciiDigits[0])
                {
                    // The first byte has already matched, so this checks the remaining three. A
                    // mismatch resets found.
                    for (var j = 1; j < doubleNewLineAsciiDigits.Length; j++)
                    {
                        if (initialFrame[i + j] != doubleNewLineAsciiDigits[j])
                        {
                            found = false;
                            break;
                        }
                        found = true;
                    }
                }

                if (found)
                {
                    // The header length includes the four separator bytes. For example,
                    // "AB\r\n\r\nXY" matches at i=2, giving 6 and returning "XY".
                    headerLength = i + 4;
                    break;
                }
            }

            // If no separator is found, headerLength stays 0 and the whole input is copied.
            var frameNoHeaderBytes = new byte[initialFrame.Length - headerLength];
            Array.Copy(initialFrame, headerLength, frameNoHeaderBytes,0, frameNoHeaderBytes.Length);
            return frameNoHeaderBytes;
        }
    }
}

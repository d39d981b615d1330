/*
 * Fetches one frame from the server over HTTP and decodes it into an Android Bitmap on a
 * thread-pool task. Without archiveTime the live one-frame URL from FrameLoader is used. With
 * archiveTime, archive mode and the start time are appended to that URL. An empty response gives
 * null, and any exception is logged and also gives null. Each call replaces the _frameLoader
 * field, which the task reads later.
 */
using System;
using System.Threading.Tasks;
using Common.Helpers;
using Core.Helpers.Cache;
using Core.Helpers.ConnectionParameters;
using Core.Helpers.Network;
using Manager;

namespace Brirarel.Util.H264
{
    public class H264ScreenshotMaker
    {
        public Task<Android.Graphics.Bitmap> MakeScreenshotAsync(ServerConnectionParams server, Guid cameraGuid, int height, int width, DateTime? archiveTime = null)
        {
            var httpClient = new McHttpClient(AndroidApplicationManager.Log);
            _frameLoader = new FrameLoader(httpClient, AndroidApplicationManager.Log);

            return Task.Run(async () =>
            {
                try
                {
                    string url = archiveTime == null ? _frameLoader.CreateOneFrameRequestUrl(server, cameraGuid, height, width) : CreateOneArchiveFrameRequestUrl(server, cameraGuid, height, width, archiveTime.Value);
                    byte[] result = await _frameLoader.ReceiveVideoFrameAsync(server, url);
                    // BitmapFactory returns null for bytes it cannot decode, so the result can be
                    // null here too.
                    return (result == null || result.Length == 0) ? null : Android.Graphics.BitmapFactory.DecodeByteArray(result, 0, result.Length);
                }
                catch (Exception ex)
                {
                    AndroidApplicationManager.Log.LogError(ex, "75433A42-421E-4611-9FEE-E1C86FABD569", "Unable to receive frame from server");
                    return null;
                }
            });
        }

        private string CreateOneArchiveFrameRequestUrl(ServerConnectionParams server, Guid cameraGuid, int height, int width, DateTime archiveTime)
        {
            var baseUrl = _frameLoader.CreateOneFrameRequestUrl(server, cameraGuid, height, width);
            // The format after the colon begins with a space, so a space follows "startTime=" in
            // the URL. The date and time are formatted with the invariant culture.
            return FormattableString.Invariant($@"{baseUrl}&mode=archive&startTime={archiveTime: dd.MM.yyyy HH:mm:ss}");
        }

        private FrameLoader _frameLoader;
    }
}

/*
 * Fetches and caches one preview frame per server, then serves it as a Xamarin.Forms image.
 * RequestPreviewAsync downloads a frame from the server's first active channel, but only when
 * CacheStorage has none for that server. GetServerPreview returns a file-backed ImageSource when
 * the cached file exists. Both methods use the server's storage id as the file name, so a preview
 * written by one is found by the other.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.Storage;
using Xamarin.Forms;

namespace Core.Helpers.Cache
{
    public class PreviewProvider : IPreviewProvider
    {
        private readonly ICacheStorage _cacheStorage;
        private readonly FrameLoader _frameLoader;
        private readonly ILogger _logger;

        public PreviewProvider(ICacheStorage cacheStorage, IHttpClient httpClient, ILogger logger)
        {
            _cacheStorage = cacheStorage;
            _logger = logger;
            _frameLoader = new FrameLoader(httpClient, logger);
        }

        public async Task RequestPreviewAsync(IServer server)
        {
            try
            {
                var firstChannel = server.ServerConfig.ActiveChannels.FirstOrDefault();
                if (firstChannel == null)
                {
                    return;
                }
                var serverId = server.ServersStorageId;
                var serverParams = firstChannel.GetServerConnectionParams();
                // An existing cached frame ends the request, so this method downloads a server's
                // preview only while no file for it exists.
                var frame = _cacheStorage.ReadServerPreview(serverId.ToString());
                if (frame != null)
                {
                    return;
                }
                var previewBytes = await _frameLoader.RequestFrame(serverParams, firstChannel.CameraId);
                if (previewBytes == null)
                {
                    return;
                }
                _cacheStorage.WriteServerPreview(serverId.ToString(), previewBytes);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "F344F63E-7452-4C74-9409-5DC8A5D3ACA7", "error while trying to load preview from server", false);
            }
        }

        public ImageSource GetServerPreview(IServer server)
        {
            var serverId = server.ServersStorageId;
            // The file is read in full only to check that it exists and loads; the image itself is
            // built from the path.
            var frame = _cacheStorage.ReadServerPreview(serverId.ToString());
            if (frame == null)
            {
                return null;
            }

            var path = _cacheStorage.GetServerPreviewFilePath(serverId.ToString());
            return ImageSource.FromFile(path);
        }
    }
}

/*
 * Keeps two preview folders under the user's personal folder. One holds camera previews, which can
 * be measured and emptied. The other holds server previews, stored as one file per server id. The
 * constructor creates both folders, so every other method assumes they exist. Server preview
 * writes and reads log their failures and carry on, and a failed read returns null. The
 * camera-folder methods let file-system exceptions reach the caller.
 */
using System;
using System.IO;
using Core.Helpers.Logging;

namespace Core.Helpers.Cache
{
    public class CacheStorage : ICacheStorage
    {
        /// <summary>
        /// Read only once, when the constructor builds the camera folder path, so assigning a new
        /// value later does not move an existing instance's folder.
        /// </summary>
        public static string CameraPreviewsFolderName = "CameraPreviewsCache";
        private const string ServerPreviewsFolderName = "ServerPreviewsCache";

        private readonly ILogger _logger;
        private string _cameraCacheDirectoryPath;
        private string _serversCacheDirectoryPath;

        public CacheStorage(ILogger logger)
        {
            _logger = logger;
            InitializeCacheFolders();
        }

        public void ClearCamerasCache()
        {
            // Directory.GetFiles returns full paths of top-level files only, so Path.Combine below
            // yields that same full path and subfolders are left untouched.
            var files = Directory.GetFiles(_cameraCacheDirectoryPath);
            foreach (var file in files)
            {
                var info = new FileInfo(Path.Combine(_cameraCacheDirectoryPath, file));
                info.Delete();
            }
        }

        public string GetCamerasCacheSizeInMb()
        {
            var files = Directory.GetFiles(_cameraCacheDirectoryPath);
            double size = 0;
            foreach (var file in files)
            {
                var info = new FileInfo(Path.Combine(_cameraCacheDirectoryPath, file));
                size += info.Length;
            }

            // Bytes become megabytes by dividing twice by 1024: 1,572,864 bytes gives 1.5 and
            // prints "1.5", while an empty folder gives exactly 0 and prints "0". The formatting
            // uses the current culture's decimal separator.
            var roundInMegabytes = size / 1024 / 1024;
            return roundInMegabytes != 0 ? roundInMegabytes.ToString("F1") : "0";
        }

        public void WriteServerPreview(string serverId, byte[] data)
        {
            try
            {
                var filePath = GetServerPreviewFilePath(serverId);
                // File.Create truncates any earlier preview stored for the same id, so the newest
                // frame replaces the old one.
                using (var fs = File.Create(filePath))
                {
                    fs.Write(data, 0, data.Length);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "236C34DA-E35E-4119-B7CF-3E61A9CEDB21", "error while trying to write frame bytes", false);
            }
        }

        public byte[] ReadServerPreview(string filePath)
        {
            try
            {
                // The argument is treated as a file name inside the server folder, and a missing
                // file returns null exactly as a read error does.
                var path = GetServerPreviewFilePath(filePath);
                return File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "74913110-601A-4DE4-ABAC-90D30ADDB299", "error while trying to read frame bytes", false);
                return null;
            }
        }

        public string GetServerPreviewFilePath(string fileName)
        {
            // The id is joined with "/" and used as the file name with no extension, which is the
            // path PreviewProvider hands to the image loader.
            return _serversCacheDirectoryPath + "/" + fileName;
        }

        private void InitializeCacheFolders()
        {
            var mediaPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            _cameraCacheDirectoryPath = Path.Combine(mediaPath, CameraPreviewsFolderName);
            if (!Directory.Exists(_cameraCacheDirectoryPath))
            {
                Directory.CreateDirectory(_cameraCacheDirectoryPath);
            }
            _serversCacheDirectoryPath = Path.Combine(mediaPath, ServerPreviewsFolderName);
            if (!Directory.Exists(_serversCacheDirectoryPath))
            {
                Directory.CreateDirectory(_serversCacheDirectoryPath);
            }
        }
    }
}

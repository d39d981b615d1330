/*
 * Stores cached image bytes as files in one folder and loads them back as Android bitmap wrappers.
 * SerializeData overwrites the target file with the given bytes, and DeserializeData reads a whole
 * file into a byte array and wraps it with the configured size. Both turn a key into a file
 * through CreateFile, which keeps only the last path segment of the key, so keys that differ only
 * before that segment share a file. A failure is logged and swallowed: a failed write leaves the
 * cache unchanged and a failed read returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Core.Helpers.Cache;
using Core.Helpers.Helpers;
using Java.IO;
using Manager;

namespace Brirarel.Cache
{
    /// <summary>
    /// Android specific implementation of image serializer.
    /// </summary>
    public class BitmapSerializer : ImageToDiskSerializer<Bitmap>
    {
        /// <summary>
        /// Passed unchanged to every BitmapWrapper built on read, as its original size.
        /// </summary>
        private readonly Size _requiredBitmapSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapSerializer"/> class.
        /// </summary>
        public BitmapSerializer(string cacheFolderPath, Size requiredBitmapSize) : base(cacheFolderPath)
        {
            _requiredBitmapSize = requiredBitmapSize;
        }

        /// <inheritdoc/>
        protected override string GetAbsolutePath(string fileName) => CacheFolderPath + "/" + fileName;

        /// <inheritdoc/>
        protected override void SerializeData(string filePath, byte[] data)
        {
            try
            {
                // The false append flag makes each write replace any earlier content of the file
                // rather than add to it.
                using (var outStream = new FileOutputStream(CreateFile(filePath), false))
                {
                    outStream.Write(data);
                }
            }
            catch (Exception e)
            {
                AndroidApplicationManager.Log.LogError(
                    e,
                    "CD760D22-211D-4AA0-861F-60E2842E6B0F",
                    $"Failed to serialize bitmap data");
            }
        }

        /// <inheritdoc/>
        protected override IImageWrapper<Bitmap> DeserializeData(string filePath)
        {
            var file = CreateFile(filePath);
            // CreateFile returns null only when building the path threw, which it has already
            // logged.
            if (file is null) return null;

            try
            {
                using (var inStream = new FileInputStream(file))
                {
                    var fileSize = file.Length();
                    // The buffer is sized from the file length so that the whole file lands in one
                    // array.
                    var data = new byte[fileSize];
                    inStream.Read(data);
                    return new BitmapWrapper(data, _requiredBitmapSize);
                }
            }
            catch (Exception e)
            {
                AndroidApplicationManager.Log.LogError(
                    e,
                    "C94DAF1C-1425-4444-9A3B-048239E5899C",
                    $"Failed to deserialize bitmap data");

                return null;
            }
        }

        /// <inheritdoc/>
        protected override IEnumerable<string> GetAllExistingKeys() => new File(CacheFolderPath)
            ?.ListFiles()
            ?.ToList()
            ?.Select(f => f.Name) ?? new List<string>();

        /// <summary>
        /// Maps a key to a file under the cache folder, or returns null after logging when the key
        /// cannot be parsed.
        /// </summary>
        private File CreateFile(string name)
        {
            File file = null;
            try
            {
                // For example, the key "a/b/c.png" yields "c.png", so the file is created directly
                // in the cache folder.
                string path = Android.Net.Uri.Parse(name).LastPathSegment;
                file = new File(GetAbsolutePath(path));
            }
            catch (Exception e)
            {
                AndroidApplicationManager.Log.LogError(
                    e,
                    "73627763-4283-4B4A-8965-BF7F89B75082",
                    "Unable to open or create file");
            }
            return file;
        }
    }
}

/*
 * Base for serializers that store each image under a string key, leaving the storage format and
 * the key listing to subclasses through abstract hooks. The public methods only route calls.
 * Writing passes the image's bytes to SerializeData, reading calls DeserializeData, and
 * DeserializeAll loads every key reported by GetAllExistingKeys.
 */
using System.Collections.Generic;

namespace Core.Helpers.Cache
{
    public abstract class ImageToDiskSerializer<TImage> : IImageSerializer<string, IImageWrapper<TImage>>
    {
        protected string CacheFolderPath;

        protected ImageToDiskSerializer(string cacheFolderPath)
        {
            CacheFolderPath = cacheFolderPath;
        }

        protected abstract string GetAbsolutePath(string fileName);

        protected abstract void SerializeData(string filePath, byte[] data);

        protected abstract IImageWrapper<TImage> DeserializeData(string filePath);

        protected abstract IEnumerable<string> GetAllExistingKeys();

        public void Serialize(string path, IImageWrapper<TImage> image)
        {
            // The key is passed unchanged as the path; whether it becomes an absolute path is left
            // to the subclass.
            SerializeData(path, image.ImageData);
        }

        public void Serialize(IDictionary<string, IImageWrapper<TImage>> images)
        {
            foreach (var image in images)
            {
                Serialize(image.Key, image.Value);
            }
        }

        public IImageWrapper<TImage> Deserialize(string key)
        {
            return DeserializeData(key);
        }

        public IDictionary<string, IImageWrapper<TImage>> DeserializeAll()
        {
            var files = GetAllExistingKeys();
            var images = new Dictionary<string, IImageWrapper<TImage>>();

            foreach (var file in files)
            {
                // Because the indexer assigns, a key listed twice keeps its last load, and
                // whatever DeserializeData returns, null included, is stored.
                images[file] = Deserialize(file);
            }

            return images;
        }
    }
}

/*
 * Adapts an image serializer to the cache interface so images are stored by key. Every read and
 * write goes straight to the serializer, and no entries are held in memory.
 */
using System.Collections.Generic;

namespace Core.Helpers.Cache
{
    public class DiskImageCache<TImage> : ICache<string, IImageWrapper<TImage>>
    {
        private readonly IImageSerializer<string, IImageWrapper<TImage>> _imageSerializer;

        public DiskImageCache(IImageSerializer<string, IImageWrapper<TImage>> imageSerializer)
        {
            _imageSerializer = imageSerializer;
        }

        public void Put(string key, IImageWrapper<TImage> obj)
        {
            _imageSerializer.Serialize(key, obj);
        }

        public void Put(IDictionary<string, IImageWrapper<TImage>> objects)
        {
            foreach (var obj in objects)
            {
                Put(obj.Key, obj.Value);
            }
        }

        public IImageWrapper<TImage> Get(string key)
        {
            var image = _imageSerializer.Deserialize(key);
            // A null from the serializer becomes KeyNotFoundException, the same way RamImageCache
            // reports a missing key, so callers can handle both caches alike.
            if (image == null)
            {
                throw new KeyNotFoundException($"Element with key {key} does not exist");
            }

            return image;
        }

        public void Remove(string key)
        { }
        public void RemoveAll()
        { }

        public IDictionary<string, IImageWrapper<TImage>> GetAll()
        {
            return _imageSerializer.DeserializeAll();
        }
    }
}

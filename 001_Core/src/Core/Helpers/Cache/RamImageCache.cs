/*
 * Keeps images in a dictionary by key. Subclasses must assign Images before any call, because it
 * is never set here.
 */
using System.Collections.Generic;

namespace Core.Helpers.Cache
{
    public abstract class RamImageCache<TImage> : ICache<string, IImageWrapper<TImage>>
    {
        protected IDictionary<string, IImageWrapper<TImage>> Images;

        public void Put(string key, IImageWrapper<TImage> obj)
        {
            Images[key] = obj;
        }

        public void Put(IDictionary<string, IImageWrapper<TImage>> objects)
        {
            foreach (var obj in objects)
            {
                Put(obj.Key, obj.Value);
            }
        }

        /// <summary>
        /// A missing key throws KeyNotFoundException rather than returning null.
        /// </summary>
        public IImageWrapper<TImage> Get(string key)
        {
            if (Images.TryGetValue(key, out var image))
            {
                return image;
            }

            throw new KeyNotFoundException($"Element with key {key} does not exist");
        }

        public void Remove(string key)
        {
            Images.Remove(key);
        }

        public void RemoveAll()
        {
            Images.Clear();
        }

        public IDictionary<string, IImageWrapper<TImage>> GetAll()
        {
            // Returns the live dictionary, not a copy, so any change a caller makes to it changes
            // the cache.
            return Images;
        }
    }
}

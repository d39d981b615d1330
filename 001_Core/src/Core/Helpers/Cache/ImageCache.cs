/*
 * Puts one image cache in front of a RAM cache and a disk cache. Put, Get, Remove and GetAll touch
 * only the RAM layer. The disk layer is reached only through FetchFromDiskSafely, which reloads
 * RAM from disk, and FlushToDiskSafely, which writes RAM out. A ClearCacheNeededEvent published
 * through the given Prism aggregator empties the RAM layer. Both transfer methods log their errors
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using Core.Helpers.Logging;
using Prism.Events;

namespace Core.Helpers.Cache
{
    public class ImageCache<TImage> : IImageCache<TImage>, IDualRamDiskCache<string, IImageWrapper<TImage>>, ICache<string, IImageWrapper<TImage>>
    {
        private readonly ICache<string, IImageWrapper<TImage>> _ramCache;
        private readonly ICache<string, IImageWrapper<TImage>> _diskCache;
        private readonly ILogger _logger;

        public ImageCache(ICache<string, IImageWrapper<TImage>> ramCache, ICache<string, IImageWrapper<TImage>> diskCache, ILogger logger, IEventAggregator eventAggregator)
        {
            _ramCache = ramCache;
            _diskCache = diskCache;
            _logger = logger;
            eventAggregator.GetEvent<ClearCacheNeededEvent>().Subscribe(ClearCache);
        }

        public void Put(string key, IImageWrapper<TImage> imageWrapper)
        {
            _ramCache.Put(key, imageWrapper);
        }

        public void Put(IDictionary<string, IImageWrapper<TImage>> objects)
        {
            _ramCache.Put(objects);
        }

        public IImageWrapper<TImage> Get(string key)
        {
            try
            {
                // Any exception, including KeyNotFoundException for a missing key, becomes null,
                // so callers test for null rather than catch.
                return _ramCache.Get(key);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Remove(string key)
        {
            _ramCache.Remove(key);
        }

        public void RemoveAll()
        {
            _ramCache.RemoveAll();
        }

        public IDictionary<string, IImageWrapper<TImage>> GetAll()
        {
            return _ramCache.GetAll();
        }

        public void FetchFromDiskSafely()
        {
            try
            {
                // RAM is emptied before the disk read, so if that read throws, the RAM layer is
                // left empty rather than holding its old entries.
                _ramCache.RemoveAll();
                var values = _diskCache.GetAll();
                _ramCache.Put(values);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "78fe34fe-2c6c-452d-bb03-4b800b1e853e", "fail update ram cache from disk", false);
            }
        }

        public void FlushToDiskSafely()
        {
            try
            {
                var ramValues = _ramCache.GetAll();
                var diskValues = _diskCache.GetAll();
                foreach (var value in ramValues)
                {
                    diskValues[value.Key] = value.Value;
                }
                // The disk layer is told to drop everything and then receives every RAM entry.
                _diskCache.RemoveAll();
                _diskCache.Put(ramValues);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "51613439-1953-492a-8290-405ce13b84f8", "fail update disk cache from ram", false);
            }
        }

        /// <summary>
        /// Clears only the RAM layer; entries already flushed to disk can be reloaded with
        /// FetchFromDiskSafely.
        /// </summary>
        private void ClearCache()
        {
            _ramCache.RemoveAll();
        }
    }
}

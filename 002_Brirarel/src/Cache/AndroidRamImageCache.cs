using System.Collections.Concurrent;
using Android.Graphics;
using Core.Helpers.Cache;

namespace Brirarel.Cache
{
    /// <summary>
    /// Android image cache object.
    /// </summary>
    public class AndroidRamImageCache : RamImageCache<Bitmap>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidRamImageCache"/> class.
        /// </summary>
        public AndroidRamImageCache()
        {
            // A concurrent dictionary lets several threads read and add images without outside
            // locking.
            Images = new ConcurrentDictionary<string, IImageWrapper<Bitmap>>();
        }
    }
}

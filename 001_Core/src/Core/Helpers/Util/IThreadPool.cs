using System;

namespace Core.Helpers.Util
{
    /// <summary>
    /// Runs work in the background on the platform's thread pool.
    /// </summary>
    public interface IThreadPool
    {
        /// <summary>
        /// Returns at once; callback later runs on a pool thread with state as its argument.
        /// </summary>
        void QueueUserWorkItem(Action<object> callback, object state);
    }
}

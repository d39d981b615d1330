/*
 * Adapts IThreadPool to the .NET thread pool. A null callback queues a work item that does
 * nothing.
 */
using System;
using System.Threading;
using Core.Helpers.Util;

namespace Brirarel.Util
{
    public class AndroidThreadPool : IThreadPool
    {
        public void QueueUserWorkItem(Action<object> callback, object state)
        {
            ThreadPool.QueueUserWorkItem((o => callback?.Invoke(o)), state);
        }
    }
}

/*
 * Splits a generic queue into a reader side and a writer side. The reader dequeues one item or all
 * items, with blocking, timeout or wait-handle variants, and can post notifications. The writer
 * only enqueues.
 */
using System.Collections.Generic;
using System.Threading;

namespace Common.Util
{
    public interface IQueueReader<T>
    {
        T Dequeue();
        T Dequeue(int millisecondTimeout);
        T Dequeue(out WaitHandle waitHandle);

        List<T> DequeueAll();
        List<T> DequeueAll(int millisecondTimeout);
        List<T> DequeueAll(out WaitHandle waitHandle);

        void SetNotifyData(SynchronizationContext context, SendOrPostCallback handler, bool onlyWhenEmpty);
        WaitHandle GetWaitHandle();

        bool HasData { get; }
        string GroupName { get; set; }
        bool IsClientServerQueue { get; set; }
        void Dispose();
    }

    public interface IQueueWriter<T>
    {
        void Enqueue(T data);
        bool IsDisposed { get; }
    }
}

/*
 * Thread-safe bounded queue whose storage lives in derived classes; every public operation takes
 * SyncObj and calls the abstract hooks _Enqueue, _Dequeue, _Shrink, _Count, _Clear and _Dispose.
 * Producers call Enqueue, which filters the item, stores it, can post a notification to a
 * SynchronizationContext, shrinks the storage when it passes MaxItemsSize and signals a
 * manual-reset event. Consumers either poll Dequeue/DequeueAll or wait on that event, which is
 * reset whenever a dequeue leaves the queue empty. An overflow sets a per-queue flag, a per-group
 * flag shared by queues of the same T, and static counters limited to one increment per queue per
 * session.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Common.Util
{
    /// <summary>
    /// Базовый класс для потокобезопасной очереди. 
    /// При добавлении нового элемента в очередь, если размер очереди больше maxItemsSize, 
    /// вызывается Shrink(), которая должна привести очередь к размеру, меньшему либо равному maxItemsSize.
    /// Добавление в очередь блокируется (без укорачивания), если размер очереди не меньше DenyToEnqueueSize.
    /// </summary>
    public abstract class DataQueueBase<T> : IQueueWriter<T>, IQueueReader<T>
    {
        /// <summary>
        /// Limit checked after each Enqueue; passing it makes the derived _Shrink drop items.
        /// </summary>
        protected int MaxItemsSize;
        /// <summary>
        /// The default filter rejects new items once the count reaches this value. The shorter
        /// constructors pass int.MaxValue, which turns rejection off.
        /// </summary>
        protected int DenyToEnqueueSize;
        protected readonly bool NeedFullDecode;

        private SynchronizationContext _notifyContext;
        private SendOrPostCallback _notifyHandler;
        /// <summary>
        /// Notification options set by SetNotifyData and read in Enqueue: post only for the item
        /// that makes the queue non-empty, post once and then forget the handler, and pass the item
        /// itself as the callback state.
        /// </summary>
        private bool _notifyOnlyWhenEmpty;
        private bool _notifyOnlyOnce;
        private bool _notifyWithData;
        private volatile bool _isDisposed;
        private string _groupName;
        private bool _overload;      // флаг переполнения очереди, сбрасывается через ClearOverloadFlag();
        private int _enqueuedCnt;    // всего было добавлено элементов
        private int _dequeuedCnt;    // всего было изъято элементов
        private int _shrinkedCnt;    // всего было удалено элементов из-за переполнения
        private bool _isClientServerQueue;
        /// <summary>
        /// Session number in which this queue last added to ClientServerOverloadCounter. It is
        /// compared with the static session so one queue adds at most one per session.
        /// </summary>
        private int clientServerOverloadCounterIncrementedSession;
        private bool _isAnalyserQueue;
        private int analyserOverloadCounterIncrementedSession;

        /// <summary>
        /// Static fields of a generic class exist once per element type, so these flags and
        /// counters are shared by all queues of the same T. Keys are registered through GroupName
        /// and set to true on overload; nothing here sets them back to false.
        /// </summary>
        public static Dictionary<string, bool> GroupOverloadFlags = new Dictionary<string, bool>();
        public static int ClientServerOverloadCounter;
        /// <summary>
        /// Sessions start at 1 while the per-queue markers start at 0, so each queue's first
        /// overload is counted.
        /// </summary>
        private static int clientServerOverloadCounterSession = 1;
        private static int analyserOverloadCounterSession = 1;
        public static int AnalyserOverloadCounter;

        /// <summary>
        /// Максимально разрешенное число элементов в очереди
        /// </summary>
        public int MaxSize
        {
            get
            {
                return MaxItemsSize;
            }
            set
            {
                // Lowering the limit shrinks the storage at once under the lock, but unlike
                // Enqueue it does not set Overload or add to ShrinkedCnt.
                lock (SyncObj)
                {
                    MaxItemsSize = value;
                    if (_Count > MaxItemsSize)
                    {
                        _Shrink();
                    }
                }
            }
        }

        /// <summary>
        /// Можно ли добавлять элемент в очередь, не вызывая при этом Shrink().
        /// </summary>
        public bool CanEnqueue
        {
            get
            {
                // Reads the count without the lock, so the answer may be stale by the time the
                // caller enqueues.
                return _Count < DenyToEnqueueSize;
            }
        }

        /// <summary>
        /// Группа очередей
        /// </summary>
        public string GroupName
        {
            get { return _groupName; }
            set
            {
                _groupName = value;
                // Registers the group with a false flag only if it is new, so assigning an
                // existing group keeps that group's current flag.
                if (_groupName != null) lock (GroupOverloadFlags) if (!GroupOverloadFlags.ContainsKey(_groupName)) GroupOverloadFlags.Add(_groupName, false);
            }
        }

        /// <summary>
        /// Флаг переполнения очереди. Сбрасывается через ClearOverloadFlag()
        /// </summary>
        public bool Overload
        {
            get { return _overload; }
        }

        /// <summary>
        /// Сброс флага переполнения очереди
        /// </summary>
        public void ClearOverloadFlag()
        {
            _overload = false;
        }

        /// <summary>
        /// Всего элементов было добавлено в очередь
        /// </summary>
        public int EnqueuedCnt
        {
            get
            {
                lock (SyncObj)
                {
                    return _enqueuedCnt;
                }
            }
        }

        /// <summary>
        /// Всего элементов было излкючено из очереди
        /// </summary>
        public int DequeuedCnt
        {
            get
            {
                lock (SyncObj)
                {
                    return _dequeuedCnt;
                }
            }
        }

        /// <summary>
        /// Всего элементов было удалено из-за переполнения
        /// </summary>
        public int ShrinkedCnt
        {
            get
            {
                lock (SyncObj)
                {
                    return _shrinkedCnt;
                }
            }
        }

        /// <summary>
        /// Resets the three totals together under the lock; the overload flag and the static
        /// counters are left unchanged.
        /// </summary>
        public void ClearCounters()
        {
            lock (SyncObj)
            {
                _enqueuedCnt = _dequeuedCnt = _shrinkedCnt = 0;
            }
        }

        protected object SyncObj = new object();
        /// <summary>
        /// Signalled by each accepted Enqueue and reset when a dequeue leaves the queue empty.
        /// Consumers get it from GetWaitHandle or from the out parameter of the dequeue methods.
        /// </summary>
        private readonly ManualResetEvent _wh = new ManualResetEvent(false);

        protected DataQueueBase(int maxItemsSize, bool needFullDecode, bool isVisualizatorQueue = false)
            : this(maxItemsSize, null, needFullDecode, isVisualizatorQueue)
        {
        }

        protected DataQueueBase(int maxItemsSize, string groupName, bool needFullDecode, bool isVisualizatorQueue = false)
            : this(maxItemsSize, int.MaxValue, groupName, needFullDecode, isVisualizatorQueue)
        {
        }

        protected DataQueueBase(int maxItemsSize, int denyToEnqueueSize, string groupName, bool needFullDecode, bool isVisualizatorQueue = false)
        {
            MaxItemsSize = maxItemsSize;
            DenyToEnqueueSize = denyToEnqueueSize;
            // Assigned through the property so the group key is added to GroupOverloadFlags.
            GroupName = groupName;
            NeedFullDecode = needFullDecode;
        }

        public void Clear()
        {
            if (_isDisposed)
            {
                return;
            }

            lock (SyncObj)
            {
                _Clear();
            }
        }

        public bool IsClientServerQueue
        {
            get { return _isClientServerQueue; }
            set { _isClientServerQueue = value; }
        }

        /// <summary>
        /// Zeroing the counter and moving to a new session lets every client-server queue count one
        /// more overload. A queue that overflows repeatedly within one session adds only once.
        /// </summary>
        public static void ClearClientServerOverloadCounter()
        {
            ClientServerOverloadCounter = 0;
            Interlocked.Increment(ref clientServerOverloadCounterSession);
        }

        public bool IsAnalyserQueue
        {
            get { return _isAnalyserQueue; }
            set { _isAnalyserQueue = value; }
        }

        /// <summary>
        /// Same session scheme as ClearClientServerOverloadCounter, applied to analyser queues.
        /// </summary>
        public static void ClearAnalyserOverloadCounter()
        {
            AnalyserOverloadCounter = 0;
            Interlocked.Increment(ref analyserOverloadCounterSession);
        }


        public void Enqueue(T data)
        {
            // Set inside the lock and acted on after it, so the static counters are updated
            // without holding SyncObj.
            bool isQueueOverloadedNow = false;
            lock (SyncObj)
            {
                // After Dispose the item is dropped, and the early return also skips AfterEnqueue.
                if (_isDisposed)
                {
                    return;
                }

                // A rejected item is dropped silently: no counters change and the event is not
                // set, though AfterEnqueue still runs.
                if (_FilterAllows(data))
                {
                    _Enqueue(data);
                    _enqueuedCnt++;

                    // With onlyWhenEmpty set, a count of 1 right after adding means the queue was
                    // empty before. One post therefore covers a burst of items until a consumer
                    // drains the queue. Post returns at once, so the handler runs later on the
                    // context, possibly after the item has already been dequeued.
                    if (!_notifyOnlyWhenEmpty || _Count == 1)
                    {
                        if (_notifyContext != null && _notifyHandler != null)
                        {
                            object obj = _notifyWithData ? data : null;
                            _notifyContext.Post(_notifyHandler, obj);
                            // One-shot mode clears the handler after the first post, so later
                            // items post nothing until SetNotifyData is called again.
                            if (_notifyOnlyOnce)
                            {
                                _notifyContext = null;
                                _notifyHandler = null;
                                _notifyOnlyOnce = false;
                            }
                        }
                    }

                    // Example with DataQueue and MaxSize 100: the 101st item makes the count 101.
                    // _Shrink drops the oldest item, Overload and the group flag become true, and
                    // ShrinkedCnt grows by 101 - 100 = 1.
                    if (_Count > MaxItemsSize)
                    {
                        var oldCount = _Count;
                        if (_Shrink())
                        {
                            _overload = true;
                            isQueueOverloadedNow = true;
                            if (_groupName != null) lock (GroupOverloadFlags) GroupOverloadFlags[_groupName] = true;
                        }
                        // Uses the real change in count, so a _Shrink that removes nothing adds
                        // zero.
                        _shrinkedCnt += oldCount - _Count;
                    }

                    // Wakes consumers blocked on the event; it stays set until a dequeue empties
                    // the queue.
                    _wh.Set();
                }
            }

            if (isQueueOverloadedNow)
            {
                // Counts this queue once per session: after the increment, the marker is moved to
                // the current session.
                if (_isClientServerQueue && clientServerOverloadCounterIncrementedSession < clientServerOverloadCounterSession)
                {
                    // ReSharper disable once AccessToStaticMemberViaDerivedType
                    Interlocked.Increment(ref ClientServerOverloadCounter);
                    clientServerOverloadCounterIncrementedSession = clientServerOverloadCounterSession;
                }

                if (_isAnalyserQueue && analyserOverloadCounterIncrementedSession < analyserOverloadCounterSession)
                {
                    Interlocked.Increment(ref AnalyserOverloadCounter);
                    analyserOverloadCounterIncrementedSession = analyserOverloadCounterSession;
                }
            }

            // Hook for derived types. It runs outside the lock, and it also runs for items the
            // filter rejected.
            AfterEnqueue();
        }

        protected virtual void AfterEnqueue()
        {
        }

        protected abstract void _Clear();

        protected abstract bool _Shrink();

        protected abstract void _Enqueue(T data);

        protected abstract int _Count { get; }

        protected abstract T _Dequeue();

        /// <summary>
        /// The default filter is the DenyToEnqueueSize check; derived types may override it to
        /// accept or reject items by content.
        /// </summary>
        protected virtual bool _FilterAllows(T data)
        {
            return CanEnqueue;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public T Dequeue()
        {
            return Dequeue(0);
        }

        /// <summary>
        /// Tries once. Only if the queue was empty does it wait up to the timeout for an Enqueue
        /// and try once more. A timeout of 0 only tests the event, so Dequeue() never blocks. It
        /// returns default(T) when nothing arrives, which callers cannot tell apart from a stored
        /// default value.
        /// </summary>
        public T Dequeue(int millisecondTimeout)
        {
            WaitHandle waitHandle;
            var result = Dequeue(out waitHandle);
            if (waitHandle != null)
            {
                if (waitHandle.WaitOne(millisecondTimeout))
                {
                    result = Dequeue(out waitHandle);
                }
            }
            return result;
        }

        /// <summary>
        /// Non-blocking core of the dequeue methods. Returns one item, or default(T) with
        /// waitHandle set to the event when the queue is empty. After Dispose it returns default(T)
        /// with a null handle, so callers do not wait.
        /// </summary>
        public T Dequeue(out WaitHandle waitHandle)
        {
            T result;
            result = default(T);
            waitHandle = null;
            lock (SyncObj)
            {
                if (_isDisposed)
                {
                    return result;
                }

                if (_Count > 0)
                {
                    result = _Dequeue();
                    _dequeuedCnt++;
                }
                else
                {
                    waitHandle = _wh;
                }

                // Reset under the lock when this call leaves the queue empty, so waiters block
                // until the next Enqueue sets it again.
                if (_Count == 0)
                {
                    _wh.Reset();
                }
            }
            return result;
        }

        public List<T> DequeueAll()
        {
            return DequeueAll(0);
        }

        /// <summary>
        /// Same wait-and-retry pattern as Dequeue(int), but drains every item on success.
        /// </summary>
        public List<T> DequeueAll(int millisecondTimeout)
        {
            WaitHandle waitHandle;
            var result = DequeueAll(out waitHandle);
            if (waitHandle != null)
            {
                if (waitHandle.WaitOne(millisecondTimeout))
                {
                    result = DequeueAll(out waitHandle);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null, not an empty list, when the queue is empty or disposed. Otherwise it
        /// removes all items in storage order and counts each one as dequeued.
        /// </summary>
        public List<T> DequeueAll(out WaitHandle waitHandle)
        {
            List<T> result = null;
            waitHandle = null;
            lock (SyncObj)
            {
                if (_isDisposed)
                {
                    return result;
                }

                if (_Count > 0)
                {
                    result = new List<T>();
                }
                else
                {
                    waitHandle = _wh;
                }

                while (_Count > 0)
                {
                    result.Add(_Dequeue());
                    _dequeuedCnt++;
                }

                if (_Count == 0)
                {
                    _wh.Reset();
                }
            }
            return result;
        }

        public WaitHandle GetWaitHandle()
        {
            return _wh;
        }

        /// <summary>
        /// Leaves the one-shot and with-data options as they were last set.
        /// </summary>
        public void SetNotifyData(SynchronizationContext context, SendOrPostCallback handler, bool onlyWhenEmpty)
        {
            lock (SyncObj)
            {
                _notifyContext = context;
                _notifyHandler = handler;
                _notifyOnlyWhenEmpty = onlyWhenEmpty;
            }
        }

        public void SetNotifyData(SynchronizationContext context, SendOrPostCallback handler, bool onlyWhenEmpty, bool onlyOnce, bool withData)
        {
            lock (SyncObj)
            {
                _notifyContext = context;
                _notifyHandler = handler;
                _notifyOnlyWhenEmpty = onlyWhenEmpty;
                _notifyOnlyOnce = onlyOnce;
                _notifyWithData = withData;
            }
        }

        /// <summary>
        /// Unlike Count, this does not check for disposal first, so it relies on _Count coping with
        /// disposed storage.
        /// </summary>
        public bool HasData
        {
            get
            {
                lock (SyncObj)
                {
                    return _Count > 0;
                }
            }
        }

        public int Count
        {
            get
            {
                if (_isDisposed)
                {
                    return 0;
                }

                lock (SyncObj)
                {
                    return _Count;
                }
            }
        }

        public int Capacity
        {
            get
            {
                return MaxItemsSize;
            }
        }

        /// <summary>
        /// Example: with MaxSize 10 the property is true from 6 items up.
        /// </summary>
        public bool IsFilledMoreThanHalf
        {
            get { return Count > 0.5 * MaxItemsSize; }
        }

        /// <summary>
        /// Marks the queue disposed before releasing the wait event and the storage, so Enqueue,
        /// Clear, Count and the dequeue methods return early afterwards. Exceptions from the
        /// derived _Dispose are swallowed.
        /// </summary>
        public void Dispose()
        {
            lock (SyncObj)
            {
                _isDisposed = true;
                _notifyHandler = null;
                _wh.Dispose();
                try
                {
                    _Dispose();
                }
                catch (Exception)
                {
                }
            }   
        }

        protected abstract void _Dispose();
    }
}

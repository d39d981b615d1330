using System;
using System.Collections.Generic;
using System.Threading;
using Manager;

namespace Common.Util
{
    /// <summary>
    /// Реализация очереди с потокобезопасностью для данных типа T
    /// </summary>
    public abstract class DataQueueBase<T> : IQueueWriter<T>, IQueueReader<T>
    {
        /// <summary>
        /// Every access to the underlying collection and the counters goes through this lock.
        /// </summary>
        protected object SyncObj = new object();

        /// <summary>
        /// Максимальное количество элементов в очереди, после превышения этого числа происходит автоматическое удаление избыточных элементов в методе Enqueue
        /// </summary>
        protected int MaxItemsSize;

        /// <summary>
        /// Если размер очереди больше этого значения, то CanEnqueue == false, а Enqueue не положит туда ничего
        /// </summary>
        protected int DenyToEnqueueSize;

        protected readonly bool NeedFullDecode;

        /// <summary>
        /// Signalled while the queue has data and reset once it drains, so readers can wait on it
        /// for the next item.
        /// </summary>
        readonly ManualResetEvent _wh = new ManualResetEvent(false);
        private SynchronizationContext _notifyContext;
        private SendOrPostCallback _notifyHandler;
        private bool _notifyOnlyWhenEmpty;
        private bool _notifyOnlyOnce;
        private bool _notifyWithData;
        private volatile bool _isDisposed;
        private string _groupName;
        private bool _overload;

        private int _enqueuedCnt; // Кол-во добавленных в очередь ео начала
        private int _dequeuedCnt; // Кол-во взятых из очереди с начала работы
        private int _shrinkedCnt; // Кол-во укороченных элементов с начала работы

        private bool _isClientServerQueue = false;
        /// <summary>
        /// Static and shared by all client-server queues. It counts overloads, and each queue adds
        /// at most one per session.
        /// </summary>
        public static int ClientServerOverloadCounter;
        /// <summary>
        /// Session number at which this queue last added to the counter; it keeps one queue from
        /// counting twice in the same session.
        /// </summary>
        private int clientServerOverloadCounterIncrementedSession;
        private static int clientServerOverloadCounterSession = 1;

        private bool _isAnalyserQueue = false;
        public static int AnalyserOverloadCounter;
        private int analyserOverloadCounterIncrementedSession;
        private static int analyserOverloadCounterSession = 1;

        /// <summary>
        /// Shared by every queue; writes lock the dictionary itself. One group's flag is set when
        /// any of its queues overloads.
        /// </summary>
        public static Dictionary<string, bool> GroupOverloadFlags = new Dictionary<string, bool>();


        #region Абстрактные и виртуальные методы, которые замещаются в потомках в зависимости от решаемой задачи

        protected abstract void _Clear();
        protected abstract bool _Shrink();
        protected abstract void _Enqueue(T data);
        protected abstract int _Count { get; }
        protected abstract T _Dequeue();
        protected abstract void _Dispose();
        #endregion

        #region интерфейс IQueueWriter
        /// <summary>
        /// Максимальное разрешенное количество элементов
        /// </summary>
        public int MaxSize
        {
            get { return MaxItemsSize; }
            set
            {
                lock (SyncObj)
                {
                    MaxItemsSize = value;
                    // Lowering the limit drops the oldest items right away, under the same lock.
                    if (_Count > MaxItemsSize) _Shrink(); // размер очереди нужно укоротить
                }
            }
        }

        /// <summary>
        /// Поставить новый элемент в очередь
        /// </summary>
        public void Enqueue(T data)
        {
            var needSetClientServerOverload = false;
            var needSetAnalyserOverload = false;
            lock (SyncObj)
            {
                // After dispose, enqueued data is silently dropped.
                if (_isDisposed) return;

                if (_FilterAllows(data))
                {
                    _Enqueue(data);
                    _enqueuedCnt++;

                    // With notify-only-when-empty, a notification is posted only when this item
                    // went into an empty queue (count is 1), so a consumer gets one wake-up per
                    // batch.
                    if (!_notifyOnlyWhenEmpty || _Count == 1)
                    {
                        if (_notifyContext != null && _notifyHandler != null)
                        {
                            var notifyData = _notifyWithData ? (object)data : null;
                            _notifyContext.Post(_notifyHandler, notifyData);
                            // A one-shot subscription is removed right after its first post.
                            if (_notifyOnlyOnce)
                            {
                                _notifyContext = null;
                                _notifyHandler = null;
                                _notifyOnlyOnce = false;
                            }
                        }
                    }

                    // The notification is posted before trimming, so the posted item may already
                    // have been dropped by the shrink.
                    if (_Count > MaxItemsSize)
                    {
                        var countBeforeShrink = _Count;
                        var overloadHappened = _Shrink();
                        if (overloadHappened)
                        {
                            _overload = true;
                            needSetClientServerOverload = true;
                            needSetAnalyserOverload = true;
                            if (_groupName != null) lock (GroupOverloadFlags) GroupOverloadFlags[_groupName] = true;
                        }
                        // Counts every dropped item, even if several are removed in one pass.
                        _shrinkedCnt += (countBeforeShrink - _Count);
                    }
                    _wh.Set();
                }
            }

            // Counter updates run outside the lock; the session check means that for example three
            // overloads in one session add only 1 until the counter is cleared.
            if (needSetClientServerOverload && _isClientServerQueue &&
                clientServerOverloadCounterIncrementedSession < clientServerOverloadCounterSession)
            {
                Interlocked.Increment(ref ClientServerOverloadCounter);
                clientServerOverloadCounterIncrementedSession = clientServerOverloadCounterSession;
            }

            if (needSetAnalyserOverload && _isAnalyserQueue &&
                analyserOverloadCounterIncrementedSession < analyserOverloadCounterSession)
            {
                Interlocked.Increment(ref AnalyserOverloadCounter);
                analyserOverloadCounterIncrementedSession = analyserOverloadCounterSession;
            }

            // Called outside the lock, so overrides may take other locks without risk of deadlock
            // with the queue lock.
            AfterEnqueue();
        }

        /// <summary>
        /// Возможно ли добавить в очередь?
        /// </summary>
        public bool CanEnqueue
        {
            get
            {
                // Read without the lock; the default limit of int.MaxValue means this is always
                // true.
                return _Count < DenyToEnqueueSize;
            }
        }

        /// <summary>
        /// Группа, к которой относится очередь (не нужна для корректного функционирования - может быть равна 0)
        /// </summary>
        public string GroupName
        {
            set
            {
                _groupName = value;
                // Registering the name up front means Overload lookups by group find a false entry
                // instead of a missing key.
                lock (GroupOverloadFlags)
                {
                    if (_groupName != null && !GroupOverloadFlags.ContainsKey(_groupName))
                    {
                        GroupOverloadFlags.Add(_groupName, false);
                    }
                }
            }
            get
            {
                return _groupName;
            }
        }

        public bool IsClientServerQueue
        {
            get { return _isClientServerQueue; }
            set { _isClientServerQueue = value; }
        }
        
        public static void ClearClientServerOverloadCounter()
        {
            ClientServerOverloadCounter = 0;
            // Moving the session forward lets every queue add to the counter once more.
            Interlocked.Increment(ref clientServerOverloadCounterSession);
        }

        public bool IsAnalyserQueue
        {
            get { return _isAnalyserQueue; }
            set { _isAnalyserQueue = value; }
        }

        public static void ClearAnalyserOverloadCounter()
        {
            AnalyserOverloadCounter = 0;
            Interlocked.Increment(ref analyserOverloadCounterSession);
        }
        #endregion

        #region Дополнительмые методы

        /// <summary>
        /// Метод, вызываемый после добавления элемента в очередь
        /// </summary>
        protected virtual void AfterEnqueue()
        {
        }

        /// <summary>
        /// Проверка возможности добавления элемента
        /// </summary>
        protected virtual bool _FilterAllows(T data)
        {
            return CanEnqueue;
        }

        /// <summary>
        /// Есть перегрузка у очереди?
        /// </summary>
        public bool Overload
        {
            get { return _overload; }
        }

        /// <summary>
        /// Очистка флага перегрузки очереди
        /// </summary>
        public void ClearOverloadFlag()
        {
            // Not locked; an overload happening at the same time can be lost by this clear.
            _overload = false;
        }

        /// <summary>
        /// Очистка буфера
        /// </summary>
        public void Clear()
        {
            // The disposed check runs outside the lock, so a Dispose on another thread can still
            // race with it.
            if (_isDisposed) return;
            lock(SyncObj)
            {
                _Clear();
            }
        }

        /// <summary>
        /// Проверка на то, что очередь уничтожена
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion

        #region интерфейс IQueueReader
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxItemsSize">Максимальное число элементов в очереди</param>
        protected DataQueueBase(int maxItemsSize, bool needFullDecode, bool isVisualizatorQueue = false) : this(maxItemsSize, null, needFullDecode, isVisualizatorQueue)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxItemsSize">Максимальное число элементов в очереди</param>
        /// <param name="groupName">Имя группы, к которой относится очередь (0 - либо вообще без имени, либо без группы)</param>
        protected DataQueueBase(int maxItemsSize, string groupName, bool needFullDecode, bool isVisualizatorQueue = false)
            : this(maxItemsSize, int.MaxValue, groupName, needFullDecode, isVisualizatorQueue)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxItemsSize">Максимальное число элементов в очереди</param>
        /// <param name="denyToEnqueueSize">Нельзя класть числа в очередь, если размер очереди привышает этот порог</param>
        /// <param name="groupName">Имя группы, к которой относится очередь (0 - либо вообще без имени, либо без группы)</param>
        protected DataQueueBase(int maxItemsSize, int denyToEnqueueSize, string groupName, bool needFullDecode, bool isVisualizatorQueue = false)
        {
            MaxItemsSize = maxItemsSize;
            DenyToEnqueueSize = denyToEnqueueSize;
            GroupName = groupName;
            NeedFullDecode = needFullDecode;
        }

        /// <summary>
        /// Запросить элемент из очереди (возвращает null, если очередь была пуста)
        /// </summary>
        public T Dequeue()
        {
            return Dequeue(0);
        }

        /// <summary>
        /// Запросить элемент из очереди с ожиданием появления данных, если очередь была пуста (возвращает null, если очередь была пуста)
        /// </summary>
        public T Dequeue(int millisecondTimeout)
        {
            WaitHandle waitHandle;
            var retVal = Dequeue(out waitHandle);
            // Waits only if the first try found the queue empty, then tries once more. Another
            // reader can take the item in between, so default is still possible.
            if (waitHandle?.WaitOne(millisecondTimeout) == true)
            {
                retVal = Dequeue(out waitHandle);
            }
            return retVal;
        }

        /// <summary>
        /// Запросить элемент из очереди (если элемента не было возвращается null), также возвращает wait-handle, связанный с очередью
        /// </summary>
        public T Dequeue(out WaitHandle waitHandle)
        {
            var retVal = default(T);
            waitHandle = null;
            lock (SyncObj)
            {
                if (_isDisposed) return retVal;
                if (_Count > 0)
                {
                    retVal = _Dequeue();
                    _dequeuedCnt++;
                }
                else
                {
                    waitHandle = _wh;
                }
                // Reset while still holding the lock, so a waiter never sees a set handle for an
                // empty queue.
                if (_Count == 0) _wh.Reset();
            }
            return retVal;
        }

        /// <summary>
        /// Запросить все содержимое очереди (возвращает null, если очередь была пуста)
        /// </summary>
        public List<T> DequeueAll()
        {
            return DequeueAll(0);
        }

        /// <summary>
        /// Запросить все содержимое очереди с ожиданием появления данных, если очередь была пуста (возвращает null, если очередь была пуста)
        /// </summary>
        public List<T> DequeueAll(int millisecondTimeout)
        {
            WaitHandle waitHandle;
            var retVal = DequeueAll(out waitHandle);
            if (waitHandle?.WaitOne(millisecondTimeout) == true)
            {
                retVal = DequeueAll(out waitHandle);
            }
            return retVal;
        }

        /// <summary>
        /// Запросить все содержимое очереди, также возвращает wait-handle, связанный с очередью
        /// </summary>
        public List<T> DequeueAll(out WaitHandle waitHandle)
        {
            List<T> retVal = null;
            waitHandle = null;
            lock (SyncObj)
            {
                if (_isDisposed) return retVal;
                // Returns null, not an empty list, when nothing was queued.
                if (_Count > 0)
                    retVal = new List<T>();
                else
                    waitHandle = _wh;

                while (_Count > 0)
                {
                    retVal.Add(_Dequeue());
                    _dequeuedCnt++;
                }
                if (_Count == 0)
                    _wh.Reset();
            }
            return retVal;
        }

        /// <summary>
        /// Возвращает WaitHandle для очереди
        /// </summary>
        public WaitHandle GetWaitHandle()
        {
            return _wh;
        }

        /// <summary>
        /// Устанавливает параметры оповещения подключившегося контекста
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

        /// <summary>
        /// Устанавливает параметры оповещения подключившегося контекста
        /// </summary>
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
        /// Есть ли в очереди данные?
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

        /// <summary>
        /// Текущее количество элементов в очереди
        /// </summary>
        public int Count
        {
            get
            {
                if (_isDisposed)
                    return 0;

                lock (SyncObj)
                {
                    return _Count;
                }
            }
        }

        /// <summary>
        /// Максимальное разрешенное количество элементов
        /// </summary>
        public int Capacity
        {
            get { return MaxItemsSize; }
        }

        /// <summary>
        /// Очередь заполнена больше, чем на половину?
        /// </summary>
        public bool IsFilledMoreThanHalf
        {
            // Uses Count, which takes the lock; for example a limit of 10 needs at least 6 items.
            get { return Count > 0.5 * MaxItemsSize; }
        }

        /// <summary>
        /// Освобождение всех ресурсов
        /// </summary>
        public void Dispose()
        {
            lock (SyncObj)
            {
                _isDisposed = true;
                _notifyHandler = null;
                // The handle is closed under the lock; a thread already waiting on it, or one that
                // fetched it earlier, can then fail.
                _wh.Close();
                try
                {
                    _Dispose();
                }
                catch (Exception ex)
                {
                    AndroidApplicationManager.Log.LogError(ex,"87ff0e7f-9604-4153-9cdf-fba1037b2559", " f0c398b6-e48f-4a20-a9a5-e0b66ff13e78");
                }
            }
        }

        /// <summary>
        /// Очистка счетчиков элементов в очереди (enqueued, dequeued, shrinked)
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public void ClearCounters()
        {
            lock (SyncObj)
            {
                _enqueuedCnt = 0;
                _dequeuedCnt = 0;
                _shrinkedCnt = 0;
            }
        }

        /// <summary>
        /// Кол-во добавленных в очередь с начала работы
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
        /// Кол-во взятых из очереди с начала работы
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
        /// Кол-во удаленных из-за переполнения очереди с начала работы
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
        #endregion
    }
}

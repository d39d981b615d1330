using System;
using System.Collections.Generic;

namespace Common.Util
{
    /// <summary>
    /// Реализация очереди с потокобезопасностью
    /// </summary>
    public class DataQueue<T> : DataQueueBase<T>
    {
        /// <summary>
        /// Guarded by SyncObj; it becomes null after dispose, which is why the readers below check
        /// it for null.
        /// </summary>
        protected Queue<T> Items;

        #region Конструкторы

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxItemsSize">Максимальное число элементов в очереди</param>
        public DataQueue(int maxItemsSize, bool needFullDecode = false, bool isVisualizatorQueue = false) : this(maxItemsSize, null, needFullDecode, isVisualizatorQueue)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxItemsSize">Максимальное число элементов в очереди</param>
        /// <param name="groupName">Имя группы, к которой относится очередь (0 - либо вообще без имени, либо без группы)</param>
        public DataQueue(int maxItemsSize, string groupName, bool needFullDecode = false, bool isVisualizatorQueue = false) 
            : this(maxItemsSize, int.MaxValue, groupName, needFullDecode, isVisualizatorQueue)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxItemsSize">Максимальное число элементов в очереди</param>
        /// <param name="denyToEnqueueSize">Нельзя класть числа в очередь, если размер очереди привышает этот порог</param>
        /// <param name="groupName">Имя группы, к которой относится очередь (0 - либо вообще без имени, либо без группы)</param>
        public DataQueue(int maxItemsSize, int denyToEnqueueSize, string groupName, bool needFullDecode = false, bool isVisualizatorQueue = false)
            : base(maxItemsSize, denyToEnqueueSize, groupName, needFullDecode, isVisualizatorQueue)
        {
            // The initial capacity is twice the limit, since the queue can briefly hold one more
            // item than MaxItemsSize before it is shrunk.
            Items = new Queue<T>(maxItemsSize*2);
        }
        #endregion

        #region Реализация виртуальных и абстрактных методов базового класса

        /// <summary>
        /// Очищает очередь, методы которые требуют реализации специфической для решаемой задачи логики необходимо замещать (override) в потомках
        /// </summary>
        protected override void _Clear()
        {
            Items.Clear();
        }

        /// <summary>
        /// Устанавливает необходимый размер очереди (после такого удаления можно добавить еще хотя бы 1 элемент в очередь)
        /// </summary>
        /// <returns>true - было удаление элементов, false - удаления не было (очередь короче или равна необходимой длине)</returns>
        protected override bool _Shrink()
        {
            var retVal = false;
            // Drops the oldest items first, so the newest data always survives an overload.
            while (Items.Count > MaxItemsSize)
            {
                Items.Dequeue();
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Кладет объект в очередь, методы которые требуют реализации специфической для решаемой задачи логики необходимо замещать в потомках
        /// </summary>
        protected override void _Enqueue(T data)
        {
            Items.Enqueue(data);
        }

        /// <summary>
        /// Забирает объект из очереди, методы которые требуют реализации специфической для решаемой задачи логики необходимо замещать в потомках
        /// </summary>
        protected override T _Dequeue()
        {
            return Items.Dequeue();
        }

        /// <summary>
        /// Получает размер очереди, методы которые требуют реализации специфической для решаемой задачи логики необходимо замещать в потомках
        /// </summary>
        protected override int _Count => Items?.Count ?? 0;

        /// <summary>
        /// Уничтожитель ресурсов очереди, методы которые требуют реализации специфической для решаемой задачи логики необходимо замещать в потомках
        /// </summary>
        protected override void _Dispose()
        {
            Items = null;
        }
        #endregion

        /// <summary>
        /// Counts matching items under the queue lock, so the result is consistent with concurrent
        /// enqueues; the predicate must not call back into the queue.
        /// </summary>
        public int PositiveConditionCount(Func<T, bool> predicate)
        {
            lock (SyncObj)
            {
                var retVal = 0;
                if(Items != null)
                    foreach (var item in Items)
                    {
                        if (predicate(item)) retVal++;
                    }
                return retVal;
            }
        }
    }
}

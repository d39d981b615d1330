/*
 * Concrete first-in-first-out storage for the thread-safe queue base. The base class takes its
 * lock and calls the protected hooks here, which act on a single Queue<T>. On overflow the oldest
 * items are dropped, and a predicate count walks the items under the same lock.
 */
using System;
using System.Collections.Generic;

// ReSharper disable InconsistentlySynchronizedField, RemoveToList.2, RedundantCatchClause

namespace Common.Util
{
    public class DataQueue<T> : DataQueueBase<T>
    {
        protected Queue<T> Items;

        public DataQueue(int maxItemsSize, bool needFullDecode = false, bool isVisualizatorQueue = false)
            : this(maxItemsSize, null, needFullDecode, isVisualizatorQueue)
        {
        }

        public DataQueue(int maxItemsSize, string groupName, bool needFullDecode = false, bool isVisualizatorQueue = false)
            : this(maxItemsSize, int.MaxValue, groupName, needFullDecode, isVisualizatorQueue)
        {
        }

        public DataQueue(int maxItemsSize, int denyToEnqueueSize, string groupName, bool needFullDecode = false, bool isVisualizatorQueue = false) : base(maxItemsSize, denyToEnqueueSize, groupName, needFullDecode, isVisualizatorQueue)
        {
            // Starts with twice the limit as capacity, so the queue can go one item past the limit
            // before shrinking without having to regrow.
            Items = new Queue<T>(maxItemsSize * 2);
        }

        protected override void _Clear()
        {
            Items.Clear();
        }

        protected override bool _Shrink()
        {
            // Drops items from the head, the oldest ones, until the count is at most the limit.
            // Returns true when at least one item was removed, which the base uses to raise the
            // overload flag.
            bool result = false;
            while (Items.Count > MaxItemsSize)
            {
                Items.Dequeue();
                result = true;
            }
            return result;
        }

        protected override void _Enqueue(T data)
        {
            Items.Enqueue(data);
        }

        protected override T _Dequeue()
        {
            return Items.Dequeue();
        }

        protected override int _Count
        {
            // Null-safe because _Dispose clears Items, so a disposed queue reports zero.
            get { return Items?.Count ?? 0; }
        }

        protected override void _Dispose()
        {
            Items = null;
        }

        /// <summary>
        /// Counts matching items without removing them. The predicate runs while the queue lock is
        /// held, so producers and consumers wait until the walk ends. Returns 0 after disposal.
        /// </summary>
        public int PositiveConditionCount(Func<T, bool> predicate)
        {
            lock (SyncObj)
            {
                var counter = 0;
                if (Items != null)
                {
                    foreach (T item in Items)
                    {
                        if (predicate(item)) ++counter;
                    }
                }
                return counter;
            }   
        }
    }
}

/*
 * Keeps running min, max, average and last value for a stream of raw items that subclasses turn
 * into numbers. Items are grouped into portions: each accepted value updates the open portion, and
 * when the subclass reports the portion full, its average, min and max join a sliding window of
 * the last AnalysePortions portions and the public results are recomputed from that window.
 * Between portion closes, Min and Max only widen with the open portion's extremes. All state is
 * guarded by ObjLocker, so Add, Clear and the getters can be called from different threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Manager;

namespace Common.Statistics
{
    public abstract class BaseFlowStatistics<T>
    {
        protected readonly object ObjLocker = new object();
        protected readonly int AnalysePortions;
        /// <summary>
        /// The three queues stay in step: each closed portion adds one entry to each, and trimming
        /// removes one from each.
        /// </summary>
        private readonly Queue<double> _portionsMaxValuesQueue = new Queue<double>(5);
        private readonly Queue<double> _portionsMinValuesQueue = new Queue<double>(5);
        private readonly Queue<double> _portionsAvgValuesQueue = new Queue<double>(5);

        /// <summary>
        /// Количество элементов, уже добавленных в порцию
        /// </summary>
        protected int PortionIndexOfItems;

        /// <summary>
        /// Сырое значение первого элемента в порции
        /// </summary>
        protected T PortionFirstItemRawValue;
        private double _portionMaxValue;
        private double _portionMinValue;
        private double _portionAvgValue;
        private int _lastAddTicks;
        private double _min;
        private double _max;
        private double _avg;
        private double _last;

        protected BaseFlowStatistics(int analysePortions = 5)
        {
            lock (ObjLocker)
            {
                AnalysePortions = analysePortions;
            }
        }

        /// <summary>
        /// Returning null drops the item entirely: it changes no counter, no portion value, Last or
        /// the time of the last add.
        /// </summary>
        protected abstract double? GetValue(T rawValue);
        /// <summary>
        /// Called after the item has been counted, with the item's raw value, so the subclass can
        /// compare it with PortionFirstItemRawValue.
        /// </summary>
        protected abstract bool IsPortionFull(T rawValue);
        protected abstract void BaseClear();

        public void Add(T rawValue)
        {
            lock (ObjLocker)
            {
                var value = GetValue(rawValue);

                if (!value.HasValue)
                {
                    return;
                }

                var newValue = value.Value;
                _portionAvgValue += newValue;
                _last = newValue;

                // The first value of a portion seeds both extremes, since the portion fields were
                // reset to 0 when the last portion closed.
                if (PortionIndexOfItems == 0)
                {
                    _portionMinValue = newValue;
                    _portionMaxValue = newValue;
                    PortionFirstItemRawValue = rawValue;
                }
                else
                {
                    if (_portionMinValue > newValue)
                    {
                        _portionMinValue = newValue;
                    }

                    if (_portionMaxValue < newValue)
                    {
                        _portionMaxValue = newValue;
                    }
                }

                PortionIndexOfItems++;
                if (IsPortionFull(rawValue))
                {
                    // The sum collected in _portionAvgValue becomes the portion's mean here, e.g.
                    // values 10, 20, 30 give 20.
                    _portionAvgValue /= PortionIndexOfItems;
                    // Trims to AnalysePortions minus one entries so the window, once the current
                    // portion is counted, holds AnalysePortions portions; with 5 stored averages,
                    // one is dropped and Avg is the mean of 4 old plus the new one.
                    while (_portionsAvgValuesQueue.Count >= AnalysePortions)
                    {
                        _portionsAvgValuesQueue.Dequeue();
                        _portionsMinValuesQueue.Dequeue();
                        _portionsMaxValuesQueue.Dequeue();
                    }
                    int totalCount = _portionsAvgValuesQueue.Count + 1;
                    double totalValue = _portionAvgValue + _portionsAvgValuesQueue.Sum();
                    // Avg is the mean of portion averages, not of items, so a portion with few
                    // items weighs as much as a full one.
                    _avg = totalValue / totalCount;
                    double portionsMinValue = _portionsMinValuesQueue.Concat(new[] { _portionMinValue }).Min();
                    _min = portionsMinValue;
                    double portionsMaxValue = _portionsMaxValuesQueue.Concat(new[] { _portionMaxValue }).Max();
                    _max = portionsMaxValue;
                    _portionsAvgValuesQueue.Enqueue(_portionAvgValue);
                    _portionsMinValuesQueue.Enqueue(_portionMinValue);
                    _portionsMaxValuesQueue.Enqueue(_portionMaxValue);
                    PortionIndexOfItems = 0;
                    _portionAvgValue = 0;
                    _portionMinValue = 0;
                    _portionMaxValue = 0;
                }
                else
                {
                    // While a portion is still open, the window results are only widened by its
                    // extremes, not recomputed.
                    if (_max < _portionMaxValue)
                    {
                        _max = _portionMaxValue;
                    }

                    if (_min > _portionMinValue)
                    {
                        _min = _portionMinValue;
                    }
                }

                _lastAddTicks = Environment.TickCount;
            }
        }

        public void Clear()
        {
            lock (ObjLocker)
            {
                _portionsAvgValuesQueue.Clear();
                _portionsMinValuesQueue.Clear();
                _portionsMaxValuesQueue.Clear();
                PortionIndexOfItems = 0;
                PortionFirstItemRawValue = default(T);
                _portionAvgValue = 0;
                _portionMinValue = 0;
                _portionMaxValue = 0;
                _lastAddTicks = 0;
                _avg = 0;
                _max = 0;
                _min = 0;
                BaseClear();
            }
        }

        public bool IsStatisticsActual(int actualPeriodMs = 5000)
        {
            lock (ObjLocker)
            {
                // True only when an item was added within the period and at least one portion has
                // closed since the last Clear.
                return (Environment.TickCount - _lastAddTicks < actualPeriodMs) && _portionsAvgValuesQueue.Count > 0;
            }
        }

        public double Min
        {
            get
            {
                lock (ObjLocker)
                {
                    return _min;
                }
            }
        }

        public double Max
        {
            get
            {
                lock (ObjLocker)
                {
                    return _max;
                }
            }
        }

        public double Avg
        {
            get
            {
                lock (ObjLocker)
                {
                    return _avg;
                }
            }
        }

        public double Last
        {
            get
            {
                lock (ObjLocker)
                {
                    return _last;
                }
            }
        }
    }
}

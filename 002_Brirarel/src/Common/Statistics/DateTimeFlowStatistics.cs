/*
 * Tracks the interval in milliseconds between successive timestamps, such as frame or request
 * arrival times. The first timestamp after construction or Clear yields no value, and a timestamp
 * earlier than the previous one is skipped but still becomes the new reference. A portion closes
 * once its span reaches the analysis window divided by the portion count.
 */
using System;

namespace Common.Statistics
{
    /// <summary>
    /// Статистика потока (потока запросов, потока кадров и т.р.), получаемого с определенной частотой
    /// </summary>
    public class DateTimeFlowStatistics : BaseFlowStatistics<DateTime>
    {
        private readonly double _portionAnalyseWindowMs;
        private DateTime _lastValueTicks;

        public DateTimeFlowStatistics(double analyseWindowMs = 5000, int analysePortions = 5) : base(analysePortions)
        {
            lock (ObjLocker)
            {
                // For example, 5000 ms over 5 portions gives 1000 ms per portion; anything below 1
                // ms is raised to 1.
                _portionAnalyseWindowMs = (double)(analyseWindowMs / analysePortions);
                if (_portionAnalyseWindowMs < 1)
                {
                    _portionAnalyseWindowMs = 1;
                }
            }
        }

        protected override double? GetValue(DateTime rawValue)
        {
            double? deltaTicks = null;
            // A default DateTime marks that no earlier timestamp exists yet.
            if (_lastValueTicks != default(DateTime))
            {
                var ts = (rawValue - _lastValueTicks);
                deltaTicks = ts.TotalMilliseconds;
            }

            if (deltaTicks < 0)
            {
                deltaTicks = null;
            }

            _lastValueTicks = rawValue;
            return deltaTicks;
        }

        protected override bool IsPortionFull(DateTime rawValue)
        {
            // PortionFirstItemRawValue is the timestamp whose interval opened the portion, so the
            // span is measured from there.
            var deltaTime = (rawValue - PortionFirstItemRawValue);
            return deltaTime.TotalMilliseconds >= _portionAnalyseWindowMs;
        }

        protected override void BaseClear()
        {
            _lastValueTicks = default(DateTime);
        }
    }
}

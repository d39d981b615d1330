/*
 * Feeds millisecond tick readings to BaseFlowStatistics as intervals between consecutive readings.
 * A portion closes once its readings span the analysis window divided by the portion count.
 */
namespace Common.Statistics
{
    public class TickCountFlowStatistics : BaseFlowStatistics<int>
    {
        private readonly double _portionAnalyseWindowMs;
        private int _lastValueTicks;

        public TickCountFlowStatistics(double analyseWindowMs = 5000.0,
                                       int analysePortions    = 5)
            : base(analysePortions)
        {
            lock (ObjLocker)
            {
                // For example, 5000 ms over 5 portions gives 1000 ms per portion; the result is
                // never below 1 ms.
                _portionAnalyseWindowMs = analyseWindowMs / analysePortions;

                if (_portionAnalyseWindowMs < 1.0) _portionAnalyseWindowMs = 1.0;
            }
        }

        protected override double? GetValue(int rawValue)
        {
            double? value = null;

            // A stored reading of zero means no previous reading, so the first value after
            // construction or BaseClear yields no interval.
            if (_lastValueTicks != 0)
                value = rawValue - _lastValueTicks;

            // A reading smaller than the previous one is discarded, but it still becomes the new
            // baseline.
            if (value < 0.0) value = null; // Bad value - skip it and not save.

            _lastValueTicks = rawValue;

            return value;
        }

        protected override bool IsPortionFull(int rawValue)
        {
            int intervalFromCreatintPortionMs = rawValue - PortionFirstItemRawValue;

            return intervalFromCreatintPortionMs >= _portionAnalyseWindowMs;
        }

        protected override void BaseClear()
        {
            _lastValueTicks = 0;
        }
    }
}

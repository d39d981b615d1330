namespace Common.Statistics
{
    /// <summary>
    /// Statistics of plain values (delays, sizes, queue lengths). Portions close by count: a window
    /// of 150 values over 5 portions closes a portion every 30 values.
    /// </summary>
    public class DoubleFlowStatistics : BaseFlowStatistics<double>
    {
        private readonly int _portionSize;

        public DoubleFlowStatistics(double analyseWindowSize = 150, int analysePortions = 5)
            : base(analysePortions)
        {
            lock (ObjLocker)
            {
                // At least one value per portion.
                _portionSize = (int)(analyseWindowSize / analysePortions);
                if (_portionSize < 1)
                {
                    _portionSize = 1;
                }
            }
        }

        protected override double? GetValue(double rawValue)
        {
            return rawValue;
        }

        protected override bool IsPortionFull(double rawValue)
        {
            // The count already includes the value being added.
            return PortionIndexOfItems >= _portionSize;
        }

        protected override void BaseClear()
        {
        }
    }
}

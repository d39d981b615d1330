/*
 * Collects four rolling statistics for a video stream: intervals for received frames, intervals
 * for frames from the buffer, frame delay and queue size. It exposes their minimum, average and
 * maximum. Frame rates are computed as 1000 divided by an interval statistic. The fastest rate
 * therefore comes from the smallest interval and the slowest from the largest.
 */
using Common.Statistics;
using System;

namespace Core.Helpers.Video
{
    public class VideoStreamStatistics
    {
        public TickCountFlowStatistics ReceiveStatistics => _receiveStatistics;
        public TickCountFlowStatistics BufferStatistics => _bufferStatistics;
        public DoubleFlowStatistics FrameStatistics => _frameStatistics;
        public DoubleFlowStatistics QueueStatistics => _queueStatistics;

        private readonly TickCountFlowStatistics _receiveStatistics = new TickCountFlowStatistics(10000, 100);
        private readonly TickCountFlowStatistics _bufferStatistics = new TickCountFlowStatistics(10000, 5);
        private readonly DoubleFlowStatistics _frameStatistics = new DoubleFlowStatistics(150, 5);
        private readonly DoubleFlowStatistics _queueStatistics = new DoubleFlowStatistics(150, 5);

        /// <summary>
        /// 1000 divided by the average receive interval; an average of 40 gives 25.
        /// </summary>
        public double GetReceiveFps()
        {
            return 1000.0 / _receiveStatistics.Avg;
        }

        /// <summary>
        /// The slowest rate comes from the largest interval; a Max of 200 gives 5.
        /// </summary>
        public double GetMinReceiveFps()
        {
            return 1000.0 / (_receiveStatistics.Max * 1.0);
        }

        /// <summary>
        /// A zero Min would give infinity, so 0 is returned instead.
        /// </summary>
        public double GetMaxReceiveFps()
        {
            double value = 1000.0 / ((_receiveStatistics.Min) * 1.0);
            if (Double.IsInfinity(value))
                return 0;
            return value;
        }

        /// <summary>
        /// Render rates use the buffer statistics in the same way as the receive rates.
        /// </summary>
        public double GetRenderFps()
        {
            return 1000.0 / _bufferStatistics.Avg;
        }

        public double GetMinRenderFps()
        {
            return 1000.0 / (_bufferStatistics.Max * 1.0);
        }

        public double GetMaxRenderFps()
        {
            double value = 1000.0 / ((_bufferStatistics.Min) * 1.0);
            if (Double.IsInfinity(value))
                return 0;
            return value;
        }

        /// <summary>
        /// The delay getters return the raw statistic values without conversion.
        /// </summary>
        public double GetReceiveAverageDelay()
        {
            return _receiveStatistics.Avg;
        }

        public double GetReceiveMinDelay()
        {
            return _receiveStatistics.Min;
        }

        public double GetReceiveMaxDelay()
        {
            return _receiveStatistics.Max;
        }

        public double GetBufferAverageDelay()
        {
            return _bufferStatistics.Avg;
        }

        public double GetBufferMinDelay()
        {
            return _bufferStatistics.Min;
        }

        public double GetBufferMaxDelay()
        {
            return _bufferStatistics.Max;
        }

        public double GetFrameAverageDelay()
        {
            return _frameStatistics.Avg;
        }

        public double GetFrameMinDelay()
        {
            return _frameStatistics.Min;
        }

        public double GetFrameMaxDelay()
        {
            return _frameStatistics.Max;
        }

        /// <summary>
        /// Queue getters return sizes, not intervals.
        /// </summary>
        public double GetQueueMaxSize()
        {
            return _queueStatistics.Max;
        }

        public double GetQueueAverageSize()
        {
            return _queueStatistics.Avg;
        }

        public double GetQueueMinValue()
        {
            return _queueStatistics.Min;
        }
    }
}

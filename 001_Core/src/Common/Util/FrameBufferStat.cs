/*
 * Collects rolling statistics for a frame buffer. Each AddStatistics call records the current tick
 * count and two queue lengths. The frame timing can be read back as an average or as a formatted
 * text line. Both are offered only while the statistics object reports itself actual for 5000.
 */
using System;
using Common.Statistics;

namespace Common.Util
{
    public class FrameBufferStat
    {
        private readonly TickCountFlowStatistics _frameStatistics = new TickCountFlowStatistics(5000, 5);
        private readonly DoubleFlowStatistics _queueStatistics = new DoubleFlowStatistics(150, 5);
        private readonly DoubleFlowStatistics _renderQueueStatistics = new DoubleFlowStatistics(150, 5);

        public void AddStatistics(int frameQueueCount, int renderFrameQueueCount)
        {
            // Environment.TickCount is in milliseconds, so the timing statistics receive one
            // millisecond tick value per added frame; the output labels them in ms.
            _frameStatistics.Add(Environment.TickCount);
            _queueStatistics.Add(frameQueueCount);
            _renderQueueStatistics.Add(renderFrameQueueCount);
        }

        public bool TryGetAvgFrameInterval(out double avgFrameInterval)
        {
            // The average is written out even when stale; callers should rely on it only when the
            // return value is true.
            avgFrameInterval = _frameStatistics.Avg;
            return _frameStatistics.IsStatisticsActual(5000);
        }

        public void Clear()
        {
            _frameStatistics.Clear();
            _queueStatistics.Clear();
            _renderQueueStatistics.Clear();
        }

        public string GetStatictics()
        {
            return GetBufferStat();
        }

        private string GetBufferStat()
        {
            if (_frameStatistics.IsStatisticsActual(5000))
            {
                // Pads with leading zeros: for example, a minimum of 7 and an average of 40 become
                // 07 and 040. Returns an empty string when the data is not actual.
                return Environment.NewLine + "Buffer(ms) " + _frameStatistics.Min.ToString("00") + " /" + _frameStatistics.Avg.ToString("000") + " /" + _frameStatistics.Max.ToString("000");
            }
            return string.Empty;
        }

        private string GetQueueStat()
        {
            string result = string.Empty;
            if (_queueStatistics.IsStatisticsActual(5000))
            {
                result += string.Format(Environment.NewLine + "Q {0}/{1}/{2}", ((int)_queueStatistics.Min), ((int)_queueStatistics.Avg), ((int)_queueStatistics.Max));
            }
            if (_renderQueueStatistics.IsStatisticsActual(5000))
            {
                result += string.Format(Environment.NewLine + "Q1 {0}/{1}/{2}", ((int)_renderQueueStatistics.Min), ((int)_renderQueueStatistics.Avg), ((int)_renderQueueStatistics.Max));
            }
            return result;
        }
    }
}

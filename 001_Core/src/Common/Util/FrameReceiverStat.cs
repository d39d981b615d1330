/*
 * Collects network receive statistics. AddReceiveStat records each frame's size and arrival time,
 * and AddDelayStat records a delay value. GetStatictics turns the statistics that are actual into
 * a text block with arrival intervals, bitrate and the maximum delay.
 */
using System;
using Common.Statistics;

namespace Common.Util
{
    public class FrameReceiverStat
	{
        private readonly DateTimeFlowStatistics _frameReceiveStatictics = new DateTimeFlowStatistics(5000, 5);
        private readonly DoubleFlowStatistics _frameDelayStatictics = new DoubleFlowStatistics(150, 5);
        private readonly DoubleFlowStatistics _frameSizeStatictics = new DoubleFlowStatistics(150, 5);

        public void AddReceiveStat(int bytesSize)
        {
            // Dividing bytes by 125000 gives megabits (8 bits per byte over 1,000,000), so the
            // size statistics are in megabits per frame.
            _frameSizeStatictics.Add(bytesSize / 125000.0);
            _frameReceiveStatictics.Add(DateTime.UtcNow);
        }

        public void AddDelayStat(double delay)
        {
            _frameDelayStatictics.Add(delay);
        }

        public double GetAvgFrameSizeBytes()
        {
            if (_frameSizeStatictics.IsStatisticsActual(5000))
            {
                return _frameSizeStatictics.Avg;
            }
            return 0;
        }

        public string GetStatictics()
        {
            var result = Environment.NewLine;
            if (_frameReceiveStatictics.IsStatisticsActual(5000))
            {
                result += "Network(ms) " + _frameReceiveStatictics.Min.ToString("00") + " /" + _frameReceiveStatictics.Avg.ToString("000") + " /" + _frameReceiveStatictics.Max.ToString("000") + Environment.NewLine;
                var avgFrameSize = GetAvgFrameSizeBytes();
                if (avgFrameSize > 0)
                {
                    // Megabits per frame times frames per second: 2 Mb frames every 40 ms give 2 ×
                    // 25 = 50.0 Mb/s.
                    result += "Bitrate(Mb/s) " + (avgFrameSize * (1000.0 / _frameReceiveStatictics.Avg)).ToString("0.0");
                }
            }
            var delayMetrics = GetFrameDelayStatistics();
            if (delayMetrics != null)
            {
                // Index 2 of the array is the maximum delay.
                result += " MaxTsInterval(ms) " + delayMetrics[2].ToString("000");
            }
            return result;
        }

        private double[] GetFrameDelayStatistics()
        {
            if (_frameDelayStatictics.IsStatisticsActual(5000))
            {
                // The order is Min, Avg, Max, Last; the method returns null when the data is not
                // actual.
                return new[] { _frameDelayStatictics.Min, _frameDelayStatictics.Avg, _frameDelayStatictics.Max, _frameDelayStatictics.Last };
            }
            return null;
        }
    }
}

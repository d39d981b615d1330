/*
 * Keeps timestamps of frames entering and leaving the decoder in two DateTimeFlowStatistics, both
 * built with 5000 and 5. The decoder adds one stamp per frame on each side. It reads the output
 * average for the performance check and fetches summary text for display. A figure is used only
 * while IsStatisticsActual(5000) holds for its side, and ResetStatistics empties both.
 */
using System;
using Common.Statistics;

namespace Brirarel.Util.H264
{
    class DecoderStatictics
    {
        public void AddInputStatictics()
        {
            _inputFrameStatistics.Add(DateTime.UtcNow);
        }

        public void AddOutputStatictics()
        {
            _outputFrameStatictics.Add(DateTime.UtcNow);
        }

        public void ResetStatistics()
        {
            _inputFrameStatistics.Clear();
            _outputFrameStatictics.Clear();
        }

        public bool TryGetAvgFramesRenderingInterval(out double avgFramesRenderingInterval)
        {
            // The average is written out even when the result is false; callers should use it only
            // when the result is true.
            avgFramesRenderingInterval = _outputFrameStatictics.Avg;
            return _outputFrameStatictics.IsStatisticsActual(5000);
        }

        public string GetInputStatistics()
        {
            string statInfo = string.Empty;

            if (_inputFrameStatistics.IsStatisticsActual(5000))
            {
                // Example: min 33, avg 40, max 52 renders as "Input stat: 33 /040 /052" on a new
                // line. When the statistics are not actual the text stays empty, so concatenating
                // it adds nothing.
                statInfo += $"{Environment.NewLine}Input stat: {_inputFrameStatistics.Min:00} /{_inputFrameStatistics.Avg:000} /{_inputFrameStatistics.Max:000}";
            }

            return statInfo;
        }

        public string GetOutputStatistics()
        {
            if (_outputFrameStatictics.IsStatisticsActual(5000))
                return $"{Environment.NewLine}Output stat: {_outputFrameStatictics.Min:00} /{_outputFrameStatictics.Avg:000} /{_outputFrameStatictics.Max:000}";

            return string.Empty;
        }

        private readonly DateTimeFlowStatistics _inputFrameStatistics = new DateTimeFlowStatistics(5000, 5);
        private readonly DateTimeFlowStatistics _outputFrameStatictics = new DateTimeFlowStatistics(5000, 5);
    }
}

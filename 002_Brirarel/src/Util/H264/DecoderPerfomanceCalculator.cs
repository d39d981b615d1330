/*
 * Detects that decoding cannot keep up with the incoming frames. A sample counts as bad when the
 * average rendering interval is more than three times the average receiving interval. The first
 * bad sample records the time. A later bad sample at least ten seconds after it invokes
 * NotEnoughReources and clears the time. Good samples leave the recorded time untouched.
 */
using System;

namespace Brirarel.Util.H264
{
    public class DecoderPerfomanceCalculator
    {
        public Action NotEnoughReources;
        private DateTime _indicationTime;

        public DecoderPerfomanceCalculator()
        {
            _indicationTime = DateTime.MinValue;
        }

        public void UpdateStatistics(double avgFrameReceivingInterval, double avgFramesRenderingInterval)
        {
            if (IsNotEnoughResources(avgFrameReceivingInterval, avgFramesRenderingInterval))
            {
                // DateTime.MinValue means no bad sample is pending, so the first bad sample only
                // starts the clock.
                if (_indicationTime == DateTime.MinValue)
                {
                    _indicationTime = DateTime.UtcNow;
                    return;
                }

                if ((DateTime.UtcNow - _indicationTime).TotalSeconds >= 10)
                    RaiseNotEnoughResourcesEvent();
            }
        }

        private bool IsNotEnoughResources(double avgFrameReceiveInterval, double avgFramesRenderingInterval)
        {
            // Example: frames arrive every 40 ms and render every 130 ms, so 130/40 = 3.25 and the
            // sample is bad. At 120 ms the ratio is exactly 3, which is not bad.
            return avgFramesRenderingInterval / avgFrameReceiveInterval > 3;
        }

        private void RaiseNotEnoughResourcesEvent()
        {
            NotEnoughReources?.Invoke();
            // The reset means the next report needs another first bad sample plus ten more
            // seconds.
            _indicationTime = DateTime.MinValue;
        }
    }
}

/*
 * Watches the time since the last received frame and raises connection warnings. A thread-pool
 * timer checks once right after Start and then once per second. A delay over 5 s raises
 * WaitingForConnection, over 15 s raises ConnectionLost, and over 30 s resets the clock so the
 * cycle begins again. Callers report each frame through ResetLastReceivedFrameTime.
 */
using System;
using System.Threading;

namespace Brirarel.Models
{
    public class NoConnectionChecker
    {
        private static readonly TimeSpan WaitConnectionTimeout = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan LostConnectionTimeout = TimeSpan.FromSeconds(15);
        private static readonly TimeSpan RestartConnectionTimeout = TimeSpan.FromSeconds(30);

        private Timer _timer;

        /// <summary>
        /// MaxValue makes the delay negative, so nothing is raised until the first reset.
        /// </summary>
        public DateTime LastReceivedFrameTimeLocal { get; private set; } = DateTime.MaxValue;

        public event EventHandler WaitingForConnection;
        public event EventHandler ConnectionLost;

        public void Start()
        {
            if (_timer == null)
            {
                // Calling Start again while the timer is running keeps the existing timer.
                _timer = new Timer(state => CheckDelayAndRaiseNoConnectionEventIfNeed(), null, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1));
            }
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        public void ResetLastReceivedFrameTime()
        {
            LastReceivedFrameTimeLocal = DateTime.Now;
        }

        private void CheckDelayAndRaiseNoConnectionEventIfNeed()
        {
            TimeSpan delay = DateTime.Now - LastReceivedFrameTimeLocal;
            // Example: ConnectionLost is raised each second from 16 s to 30 s. At 31 s the time
            // resets, and waiting events resume after five more seconds.
            if (delay > RestartConnectionTimeout)
            {
                ResetLastReceivedFrameTime();
            }
            else if (delay > LostConnectionTimeout)
            {
                RaiseConnectionLost();
            }
            else if (delay > WaitConnectionTimeout)
            {
                RaiseWaitingForConnection();
            }
        }

        private void RaiseWaitingForConnection()
        {
            WaitingForConnection?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseConnectionLost()
        {
            ConnectionLost?.Invoke(this, EventArgs.Empty);
        }
    }
}

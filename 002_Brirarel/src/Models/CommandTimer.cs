/*
 * Wraps a System.Timers.Timer that ticks at the continuous interval (200 ms by default) and raises
 * Fire from ticks. In step mode, a tick raises Fire only once the step interval (1500 ms by
 * default) has passed since the last raise. So steps come about once per interval, rounded up to
 * the next tick. Ticks, and so Fire handlers, run on thread-pool threads.
 */
using System;
using System.Timers;

namespace Brirarel.Models
{
    public class CommandTimer
    {
        private readonly Timer _commandTimer;
        private readonly bool _stepCommandMode;
        private readonly int _stepCommandIntervalMs;

        /// <summary>
        /// Starts at DateTime's default minimum, so the first tick in step mode always fires.
        /// </summary>
        private DateTime _lastActionRaisedTime;

        public CommandTimer(bool stepCommandMode, int stepCommandIntervalMs = 1500, int continiousCommandIntervalMs = 200)
        {
            _stepCommandMode = stepCommandMode;
            _stepCommandIntervalMs = stepCommandIntervalMs;
            _commandTimer = new Timer(continiousCommandIntervalMs);
            _commandTimer.Elapsed += CommandTimerAction;
        }

        public event Action Fire;

        public void Start()
        {
            _commandTimer.Start();
        }

        public void Stop()
        {
            _commandTimer.Stop();
        }

        private void CommandTimerAction(object sender, ElapsedEventArgs e)
        {
            double totalMilliSeconds = (DateTime.UtcNow - _lastActionRaisedTime).TotalMilliseconds;
            if (!_stepCommandMode || totalMilliSeconds > _stepCommandIntervalMs)
            {
                RaiseAction();
            }
        }

        private void RaiseAction()
        {
            if (Fire != null)
            {
                Fire();
                // Stamped only after the handlers return, and only when a handler is attached, so
                // the step interval counts from the end of the last raise.
                _lastActionRaisedTime = DateTime.UtcNow;
            }
        }
    }
}

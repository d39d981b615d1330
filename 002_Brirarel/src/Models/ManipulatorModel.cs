/*
 * Turns a dragged track point into repeated Move commands and a final Stop for a manipulator.
 * Starting a drag sets the moving flag and starts a CommandTimer. Each drag update only stores the
 * latest offset. Each timer tick normalizes that offset through ManipulatorsUtil and raises Move
 * unless the result is empty. Finishing the drag stops the timer, clears the flag and raises Stop.
 * Step mode comes from _util.IsStepParams().
 */
using Android.Views;
using Common.Util;
using System;
using System.Drawing;
using Brirarel.Interfaces;

namespace Brirarel.Models
{
    public class ManipulatorModel : ITouchListener
    {
        private readonly ManipulatorsUtil _util;
        private readonly CommandTimer _commandTimer;
        private double _maxOffset;
        private Point _lastOffset;
        /// <summary>
        /// Guards _isMoving between the touch thread and ticks on timer threads. Move is raised
        /// while this lock is held.
        /// </summary>
        private readonly object _commandLock = new object();
        private bool _isMoving;

        public event Action Stop;
        public event Action<Point> Move;

        public ManipulatorModel(ManipulatorType type, bool stepMode, bool supportDiagonalCommand, double maxOffset)
        {
            _maxOffset = maxOffset;
            _util = new ManipulatorsUtil(type, stepMode, supportDiagonalCommand);
            _commandTimer = CreateCommandTimer();
        }
        private CommandTimer CreateCommandTimer()
        {
            const int stepCommandIntervalMs = 1500;
            const int continiousCommandIntervalMs = 200;
            CommandTimer commandTimer = new CommandTimer(_util.IsStepParams(), stepCommandIntervalMs, continiousCommandIntervalMs);
            commandTimer.Fire += CommandTimerAction;
            return commandTimer;
        }

        void ITouchListener.TrackPointStartedMoving(MotionEvent e)
        {
            lock (_commandLock)
            {
                _isMoving = true;
            }
            _commandTimer.Start();
        }

        void ITouchListener.TrackPointMoved(Point offset)
        {
            // Written without the lock. A tick reads whichever offset was stored last, so updates
            // that arrive between two ticks are dropped.
            _lastOffset = offset;
        }

        void ITouchListener.TrackPointFinishedMoving()
        {
            // The timer halts and any running tick completes before Stop is raised.
            _commandTimer.Stop();
            // Waiting here holds Stop back behind a tick that is already inside
            // CommandTimerAction. Ticks that arrive later see the cleared flag and return without
            // raising Move.
            lock (_commandLock)
            {
                _isMoving = false;
            }
            RaiseStopAction();
        }

        private void CommandTimerAction()
        {
            lock (_commandLock)
            {
                if (!_isMoving)
                {
                    return;
                }
                Point normOffset = _util.NormalizeOffset(_lastOffset, _maxOffset);
                // A zero normalized offset raises nothing, so a Move of (0, 0) is never sent.
                if (normOffset != Point.Empty)
                {
                    RaiseMoveAction(normOffset);
                }
            }
        }

        private void RaiseMoveAction(Point point)
        {
            Move?.Invoke(point);
        }

        private void RaiseStopAction()
        {
            Stop?.Invoke();
        }
    }
}

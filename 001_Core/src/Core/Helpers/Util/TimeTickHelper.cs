/*
 * Compares the milliseconds elapsed since a stored Environment.TickCount against a duration,
 * treating a negative difference as elapsed too.
 */
using System;

namespace Core.Helpers.Util
{
    public static class TimeTickHelper
    {
        /// <summary>
        /// When the time is over, also resets lastTicks to now; from 1000 at tick 1600 with 500 ms
        /// it returns true and stores 1600.
        /// </summary>
        public static bool IsTimeOverRef(ref int lastTicks, double durationMs)
        {
            var currTicks = Environment.TickCount;
            var delta = currTicks - lastTicks; // can be negative

            var result = delta > durationMs || delta < 0;
            if (result)
                lastTicks = currTicks;

            return result;
        }

        public static bool IsTimeOver(int lastTicks, double durationMs)
        {
            var delta = Environment.TickCount - lastTicks; // can be negative
            return delta > durationMs || delta < 0;
        }

    }
}

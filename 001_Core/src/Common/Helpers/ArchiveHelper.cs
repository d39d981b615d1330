using System;

namespace Common.Helpers
{
    public static class ArchiveHelper
    {
        /// <summary>
        /// Playback speed as a factor of real time, the value of the archive request's "speed"
        /// parameter. The steps halve and double from 1: SMin is one step below 0.25, and S0_6 is
        /// the 0.5 item of the speed menu.
        /// </summary>
        public static double SpeedValue(ArchiveSpeedValue speed)
        {
            switch (speed)
            {
                case ArchiveSpeedValue.SMin:
                    return 0.125;
                case ArchiveSpeedValue.S0_25:
                    return 0.25;
                case ArchiveSpeedValue.S0_6:
                    return 0.5;
                case ArchiveSpeedValue.S1:
                    return 1;
                case ArchiveSpeedValue.S2:
                    return 2;
                case ArchiveSpeedValue.S4:
                    return 4;
                case ArchiveSpeedValue.S8:
                    return 8;
                case ArchiveSpeedValue.x10:
                    return 10;
                case ArchiveSpeedValue.S16:
                    return 16;
                default:
                    throw new ArgumentOutOfRangeException(nameof(speed), speed, null);
            }
        }
    }
}

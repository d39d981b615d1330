/*
 * Turns a raw control offset into an integer movement vector whose Y sign is flipped on return.
 * Offsets inside a dead zone become zero on that axis. In step mode the vector snaps to a fixed
 * magnitude of 50 along a horizontal, vertical or, if allowed, diagonal direction chosen by the
 * angle; otherwise each axis is curved to the range -100 to 100 and, without diagonal support,
 * only the larger axis is kept.
 */
using System;
using System.Drawing;

namespace Common.Util
{
    public class ManipulatorsUtil
    {
        /// <summary>
        /// Angles are in radians and compared with the absolute angle of the offset.
        /// </summary>
        private const  double SeparatorAngleIfManipulatorSupportsDiagonalMovement        = 1.1780972450961724;   // 67.5 degree
        private const  double SeparatorAngleIfManipulatorDoesNotSupportDiagonalMovement = 0.7853981633974483; // 45   degree

        private readonly bool _stepParams;
        private readonly bool _supportDiagonal;
        private readonly ManipulatorType _manipulatorType;

        public ManipulatorsUtil(ManipulatorType type, bool stepParams, bool supportDiagonal)
        {
            _manipulatorType = type;
            _stepParams = stepParams;
            _supportDiagonal = supportDiagonal;
        }

        public bool IsStepParams()
        {
            return _stepParams;
        }

        public Point NormalizeOffset(PointF offset, double maxOffset)
        {
            // For example, a maxOffset of 100 gives a dead zone of 10 in step mode and 7.5
            // otherwise, applied per axis.
            var deadZone = _stepParams ? maxOffset * 0.1 : maxOffset * 0.075;

            if (Math.Abs(offset.X) < deadZone)
                offset.X = 0;
            if (Math.Abs(offset.Y) < deadZone)
                offset.Y = 0;

            if ((offset.X == 0) && (offset.Y == 0))
            {
                return Point.Empty;
            }

            // для джойстиков
            if (!_stepParams)
            {
                return NormalizeContiniousOffset(offset, maxOffset);
            }

            return NormalizeStepOffset(offset);
        }

        private Point NormalizeStepOffset(PointF offset)
        {
            // Only reached when at least one axis is nonzero; with X equal to 0 the float division
            // gives an infinity and Atan returns plus or minus a right angle, which selects the
            // vertical branch.
            var angle = Math.Atan(offset.Y / offset.X);

            // Steeper than 67.5 degrees with diagonal support, or 45 degrees without, counts as
            // vertical.
            if ((_supportDiagonal ? SeparatorAngleIfManipulatorSupportsDiagonalMovement : SeparatorAngleIfManipulatorDoesNotSupportDiagonalMovement)
                < Math.Abs(angle))
            {
                offset.X = 0;
                offset.Y = 50 * Math.Sign(offset.Y);
            }
            else if ((SeparatorAngleIfManipulatorDoesNotSupportDiagonalMovement / 2 < Math.Abs(angle)) && _supportDiagonal)
            {
                // Between 22.5 and 67.5 degrees the step is diagonal; for offset (10, -10) the
                // angle is -45 degrees, X becomes 50, Y becomes -50, and the result is (50, 50).
                offset.X = 50 * Math.Sign(offset.X);
                offset.Y = offset.X * Math.Sign(angle);
            }
            else
            {
                offset.X = 50 * Math.Sign(offset.X);
                offset.Y = 0;
            }

            return new Point((int)offset.X, -1 * (int)offset.Y);
        }

        private Point NormalizeContiniousOffset(PointF offset, double maxOffset)
        {
            offset.X = Interpolation(offset.X, maxOffset);
            offset.Y = Interpolation(offset.Y, maxOffset);

            if (!_supportDiagonal)
            {
                // Keeps only the dominant axis; on a tie X is cleared and Y kept.
                if (Math.Abs(offset.X) > Math.Abs(offset.Y))                
                    offset.Y = 0;                
                else
                    offset.X = 0;
            }

            return new Point((int)offset.X, -1 * (int)offset.Y);
        }

        /// <summary>
        /// Функция корректирует ввод и выдает значение в диапазоне от -100 до 100
        /// В случае джойстика используется квадратичное сглаживание, в остальных случаях — сглаживание по 4-й степени
        /// В случае недобора элемент управления происходит растягивание до 100 или -100
        /// Учитывается максимально возможный отступ.
        /// </summary>
        private float Interpolation(double value, double maxOffset)
        {
            // An even power drops the sign, which the final Math.Sign restores.
            var pow = _manipulatorType == ManipulatorType.Joystick ? 2 : 4;
            var coef = 100 / Math.Pow(maxOffset, pow);// требуется для стетяжки до +-100

            // For example, a joystick with maxOffset 100 and value 50 gives 50 squared times 0.01,
            // which is 25, and a value equal to maxOffset gives 100.
            return (float)(Math.Round(Math.Pow(value, pow) * coef) * Math.Sign(value));
        }
    }
}

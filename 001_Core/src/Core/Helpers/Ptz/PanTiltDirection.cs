/*
 * Flag set of eight pan-tilt directions. Diagonal combines the four corner bits and Any combines
 * all eight; for example, Any is 15 plus 240, which is 255.
 */
using System;

namespace Core.Helpers.Ptz {
  [Flags]
  public enum PanTiltDirection {
    None = 0,
    Any = Left | Top | Right | Bottom | Diagonal,
    Left = 1 << 0,
    Top = 1 << 1,
    Right = 1 << 2,
    Bottom = 1 << 3,
    LeftTop = 1 << 4,
    RightTop = 1 << 5,
    RightBottom = 1 << 6,
    LeftBottom = 1 << 7,
    Diagonal = LeftTop | RightTop | RightBottom | LeftBottom
  }
}

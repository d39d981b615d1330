/*
 * Lists the on-screen manipulator kinds: none, a joystick or a slider.
 */
namespace Common.Util
{
    public enum ManipulatorType
    {
        None = 0,
        Joystick = 1,
        Slider = 2
    }
}

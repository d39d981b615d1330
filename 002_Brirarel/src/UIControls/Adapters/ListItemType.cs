/*
 * Codes for list entries, grouped as playback tools, date, time and speed selection, grid sizes,
 * the error log, stream switching and PTZ controls, with None first at value zero.
 */
namespace Brirarel.UIControls.Adapters
{
    public enum ListItemType
    {
        None,

        Archive,
        Sound,
        ScreenShot,
        Zoom,
        SelectionDate,
        SelectionTime,
        SelectionSpeed,

        TwoCamGrid,
        FourCamGrid,
        SixCamGrid,
        SixCustomCamGrid,
        EightCamGrid,
        EightCustomCamGrid,
        FifCamGrid,

        LogError,
        
        SwitchVideoStream,
        
        MoveToMode,
        HomePosition,
        Presets,
        FocusAuto,
        FocusNear,
        FocusFar
    }
}

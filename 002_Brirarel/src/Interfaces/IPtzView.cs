/*
 * View side of PTZ control: it shows joystick or slider manipulators, toggles toolbar buttons,
 * lists presets and toggles move-to mode.
 */
using Brirarel.Models;

namespace Brirarel.Interfaces
{
    public interface IPtzView
    {
        void ShowJoystick(ManipulatorCreationParams manipulatorParams);
        void ShowSlider(ManipulatorCreationParams manipulatorParams);

        void SetToolbarButtonVisibility(ToolbarButtonType button, bool isVisible);
        void ShowPresets(string[] presets);
        void ToggleMoveToMode();
    }
}

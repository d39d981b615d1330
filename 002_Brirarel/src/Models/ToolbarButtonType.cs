/*
 * Identifies toolbar buttons for screenshots, user scenarios, PTZ and focus controls, archive and
 * realtime switching, archive playback and quality.
 */
namespace Brirarel.Models
{
    public enum ToolbarButtonType
    {
        Screenshot,
        ShowUserScenarios,
        Ptz,
        Archive,
        Realtime,
        MoveToButton,
        GoHomeButton,
        PresetsButton,
        FocusNearButton,
        FocusFarButton,
        FocusAutoButton,
        ArchiveForward,
        ArchiveBackward,
        ArchivePause,
        Quality
    }
}

using System;
using Prism.Events;

namespace Core.Helpers.GUI.SearchTab
{
    /// <summary>
    /// Published by the monitoring tab when the user asks to choose the camera of a cell. Carries
    /// the cell index and the camera now in the cell (Guid.Empty for an empty cell); the search tab
    /// then puts the camera tapped next into that cell.
    /// </summary>
    public class CameraForCellRequestedEvent : PubSubEvent<(int cellIndex, Guid prevCameraId)>
    {
    }
}

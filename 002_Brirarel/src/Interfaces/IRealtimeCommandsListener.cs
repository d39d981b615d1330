/*
 * Receives realtime-view commands: showing the PTZ joystick, switching to archive and showing user
 * scenarios asynchronously.
 */
using System.Threading.Tasks;

namespace Brirarel.Interfaces
{
    public interface IRealtimeCommandsListener : ICommonCommandsListener
    {
        void OnShowPtzJoystickCommand();

        void OnSwitchToArchive();

        Task ShowUserScenariosAsync();
    }
}

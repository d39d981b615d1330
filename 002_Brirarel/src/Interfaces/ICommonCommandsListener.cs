/*
 * Receives the screenshot and stream-type commands shared by realtime and archive listeners.
 */
namespace Brirarel.Interfaces
{
    public interface ICommonCommandsListener
    {
        void OnScreenshotCommand();
        void OnStreamTypeChanged();
    }
}

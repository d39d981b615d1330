/*
 * Receives archive playback commands: forward, backward, pause, play, jumping to a time and
 * returning to realtime.
 */
using System;

namespace Brirarel.Interfaces
{
    public interface IArchiveCommandsListener : ICommonCommandsListener
    {
        event Action<DateTime> ArchiveDatePicked;
        void OnForwardCommand();

        void OnBackwardCommand();

        void OnPauseCommand();

        void OnPlayCommand();

        void OnSwitchToRealtime();

        void OnNewArchiveTimeRequested(DateTime dateTime);
    }
}

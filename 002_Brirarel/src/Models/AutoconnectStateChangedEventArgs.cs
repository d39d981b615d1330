/*
 * Carries the flag for autoconnecting on app launch with an autoconnect state change event.
 */
using System;

namespace Brirarel.Models
{
    public class AutoconnectStateChangedEventArgs : EventArgs
    {
        public AutoconnectStateChangedEventArgs(bool autoconnectOnAppLaunch)
        {
            AutoconnectOnAppLaunch = autoconnectOnAppLaunch;
        }

        public bool AutoconnectOnAppLaunch { get; set; }
    }
}

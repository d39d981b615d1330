using System;

namespace Manager
{
    /// <summary>
    /// Class that stores version where new function was added
    /// </summary>
    public static class FunctionsBrirarelVersion
    {
        /// <summary>
        /// Version where archive was upgraded
        /// </summary>
        public static Version ArchiveSupport = new Version("1.6.0");
        /// <summary>
        /// Minimum server version that enables PTZ control.
        /// </summary>
        public static Version PtzSupport = new Version("1.9.0");
        /// <summary>
        /// Minimum server version that enables HLS streaming.
        /// </summary>
        public static Version HlsSupport = new Version("1.12.0");
        /// <summary>
        /// Minimum server version that enables push notifications.
        /// </summary>
        public static Version PushNotificationSupport = new Version("1.13.0");
    }
}

using System;

namespace Core.Helpers.AppEnvironment
{
    /// <summary>
    /// The device as servers and the push service see it: DeviceId is the install's lasting id
    /// (sent as id= and computerid=), PlatformName the OS name (sent as os=).
    /// </summary>
    public class DeviceInfo
    {
        private readonly string _model;

        public DeviceInfo(Guid deviceId, string model, string platformName)
        {
            DeviceId = deviceId;
            _model = model;
            PlatformName = platformName;
        }

        public Guid DeviceId { get; }

        public string PlatformName { get; }

        /// <summary>
        /// Tab-indented lines for the system-info log.
        /// </summary>
        public override string ToString()
        {
            return $"DeviceId = {DeviceId}\n\t" +
                   $"Model = {_model}\n\t" +
                   $"PlatformName = {PlatformName}";
        }
    }
}

using System;
using Core.Helpers.Logging;
using Core.Helpers.Rebranding;

namespace Core.Helpers.AppEnvironment
{
    /// <summary>
    /// The platform-independent part of the environment service: the brand, a session id new at
    /// each start, and the addresses of the app's web services, which Initialize reads from the
    /// environment the app runs in. The platform supplies the device and the app folder.
    /// </summary>
    public abstract class BaseEnvironmentService : IEnvironmentService
    {
        /// <summary>
        /// Host, optional port and path of the assistant's hub, without a scheme.
        /// </summary>
        public const string SmartAssistantAddressVariable = "BRIRAREL_SMART_ASSISTANT_ADDRESS";

        /// <summary>
        /// Absolute base address of the push service.
        /// </summary>
        public const string PushServerAddressVariable = "BRIRAREL_PUSH_SERVER_ADDRESS";

        /// <summary>
        /// Host and optional port of the cloud website, without a scheme; the brand's when unset.
        /// </summary>
        public const string CloudWebsiteVariable = "BRIRAREL_CLOUD_WEBSITE";

        private readonly ILogger _logger;

        protected BaseEnvironmentService(ILogger logger)
        {
            _logger = logger;
            SessionId = Guid.NewGuid().ToString();
        }

        public EnvironmentParameters EnvironmentParameters { get; } = new EnvironmentParameters();

        public IRebranding BrandInfo { get; } = new BrirarelRebranding();

        /// <summary>
        /// Sent with each request to the video servers; the same for the whole run.
        /// </summary>
        public string SessionId { get; }

        public abstract string AppFolderPath { get; }

        public abstract DeviceInfo DeviceInfo { get; }

        public abstract void CreateAppFilesFolderIfNotExist();

        /// <summary>
        /// Fills the web services' addresses from the environment variables that name them. The
        /// brand names no address, so an address left unset stays null and the service behind it
        /// is not reached (its calls fail and are logged).
        /// </summary>
        public void Initialize()
        {
            var addresses = EnvironmentParameters.WebServicesAddresses;
            addresses.SmartAssistantAddress = ReadAddress(SmartAssistantAddressVariable);

            // Requests are made relative to the push address, so it must end in "/" for its last
            // path segment to be kept.
            var pushServerAddress = ReadAddress(PushServerAddressVariable);
            addresses.PushServerAddress = pushServerAddress == null || pushServerAddress.EndsWith("/")
                ? pushServerAddress
                : pushServerAddress + "/";

            _logger?.LogSysInfo($"SmartAssistantAddress = {addresses.SmartAssistantAddress ?? "not set"}\n\t" +
                                $"PushServerAddress = {addresses.PushServerAddress ?? "not set"}");
        }

        internal static string ReadAddress(string variable)
        {
            var value = Environment.GetEnvironmentVariable(variable)?.Trim();
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}

namespace Core.Helpers.AppEnvironment
{
    /// <summary>
    /// Where the app's own web services are. Settable, so a run can point them at local stand-ins.
    /// </summary>
    public class WebServicesAddresses
    {
        /// <summary>
        /// Host, optional port and path of the assistant's SignalR hub, without a scheme: the
        /// client always puts "https://" in front.
        /// </summary>
        public string SmartAssistantAddress { get; set; }

        /// <summary>
        /// Absolute base address of the push service, ending in "/": device registrations are posted
        /// to the relative path api/mobileinfo under it.
        /// </summary>
        public string PushServerAddress { get; set; }
    }
}

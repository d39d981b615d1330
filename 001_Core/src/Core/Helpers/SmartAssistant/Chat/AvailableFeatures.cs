/*
 * Carries three independent on/off flags for what the client may offer.
 */
namespace Core.Helpers.SmartAssistant.Chat
{
    public class AvailableFeatures
    {
        public bool AreFacesFeaturesEnabled { get; set; }
        public bool IsDemoServer { get; set; }
        public bool IsSmartAssistantSupported { get; set; }
    }
}

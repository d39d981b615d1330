/*
 * Capability flags of one server. ServerConfig.GetCopy copies each flag by name, so a flag added
 * here needs its own line there too.
 */
namespace Core.Helpers.Storage
{
    /// <summary>
    /// Server capability flags filled while connecting.
    /// </summary>
    public interface IEnabledFeatures
    {
        bool IsProfilesSupported { get; set; }
        bool IsSmartAssistantSupported { get; set; }
        bool CanReceiveSound { get; set; }
        bool CanPtz { get; set; }
        bool CanRunUserScenarios { get; set; }
        bool IsAnyFacesModuleEnabled { get; set; }
        bool CanReceivePush { get; set; }
    }
}

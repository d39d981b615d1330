/*
 * A mutable bag of server capability flags; the server types set some of them while connecting.
 */
namespace Core.Helpers.Storage
{
    public class EnabledFeatures : IEnabledFeatures
    {
        public bool IsProfilesSupported { get; set; }
        public bool IsSmartAssistantSupported { get; set; }
        public bool CanReceiveSound { get; set; }
        public bool CanPtz { get; set; }
        public bool CanRunUserScenarios { get; set; }
        public bool IsAnyFacesModuleEnabled { get; set; }
        public bool CanReceivePush { get; set; }

        /// <summary>
        /// Lists every flag as Name = value on its own line, each line after the first starting
        /// with a tab.
        /// </summary>
        public override string ToString()
        {
            return $"IsProfilesSupported = {IsProfilesSupported}\n\t" +
                   $"IsSmartAssistantSupported = {IsSmartAssistantSupported}\n\t" +
                   $"CanReceiveSound = {CanReceiveSound}\n\t" +
                   $"CanPtz = {CanPtz}\n\t" +
                   $"CanRunUserScenarios = {CanRunUserScenarios}\n\t" +
                   $"IsAnyFacesModuleEnabled = {IsAnyFacesModuleEnabled}\n\t" +
                   $"CanReceivePush = {CanReceivePush}";
        }
    }
}

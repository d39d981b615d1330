namespace Core.Helpers.AppEnvironment
{
    /// <summary>
    /// Settings of the environment the app runs in, filled by the environment service at start.
    /// </summary>
    public class EnvironmentParameters
    {
        public WebServicesAddresses WebServicesAddresses { get; } = new WebServicesAddresses();
    }
}

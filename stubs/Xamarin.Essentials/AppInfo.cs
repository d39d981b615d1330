// Stand-in for Xamarin.Essentials, written from the project's calls: the app's name and version, taken
// from the entry assembly of the running process.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>A host or test may set the version the app runs as in this variable; it is read on every call.</summary>
        internal const string VersionVariable = "BRIRAREL_APP_VERSION";

        public static string Name => Assembly.GetEntryAssembly()?.GetName().Name ?? AppDomain.CurrentDomain.FriendlyName;

        public static string VersionString
        {
            get
            {
                var set = Environment.GetEnvironmentVariable(VersionVariable);
                if (!string.IsNullOrWhiteSpace(set)) return set.Trim();
                var entry = Assembly.GetEntryAssembly();
                var informational = entry?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                if (!string.IsNullOrWhiteSpace(informational)) return informational.Split('+')[0];
                return entry?.GetName().Version?.ToString(3) ?? "1.0.0";
            }
        }
    }
}

// Stand-in for Xamarin.Essentials, written from the project's calls: the launch history of versions,
// kept in Preferences under its own shared name.
using System;
using System.Linq;

namespace Xamarin.Essentials
{
    /// <summary>
    /// A launch is recorded once per app start: Track() starts a new launch, except that it takes over a
    /// launch which a query (made before Track in the same start) already recorded. A change of data folder
    /// or of AppInfo.VersionString also starts a new launch, so each test run in its own folder is a first
    /// launch.
    /// </summary>
    public static class VersionTracking
    {
        const string SharedName = "VersionTracking", VersionsKey = "versions";
        static readonly object Gate = new object();
        static Launch current;

        public static void Track()
        {
            lock (Gate)
            {
                if (current != null && !current.Tracked && current.IsCurrent) current.Tracked = true;
                else current = Begin(tracked: true);
            }
        }

        public static bool IsFirstLaunchForVersion(string version)
        {
            var launch = Current();
            return launch.Version == version && launch.IsFirstForVersion;
        }

        static Launch Current()
        {
            lock (Gate) return current != null && current.IsCurrent ? current : current = Begin(tracked: false);
        }

        static Launch Begin(bool tracked)
        {
            var version = AppInfo.VersionString;
            var history = Preferences.Get(VersionsKey, string.Empty, SharedName).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            var first = !history.Contains(version);
            if (first) Preferences.Set(VersionsKey, string.Join("|", history.Concat(new[] { version })), SharedName);
            return new Launch(FileSystem.AppDataDirectory, version, first) { Tracked = tracked };
        }

        sealed class Launch
        {
            public Launch(string folder, string version, bool isFirstForVersion)
            {
                Folder = folder;
                Version = version;
                IsFirstForVersion = isFirstForVersion;
            }

            public string Folder { get; }
            public string Version { get; }
            public bool IsFirstForVersion { get; }
            public bool Tracked { get; set; }
            public bool IsCurrent => Folder == FileSystem.AppDataDirectory && Version == AppInfo.VersionString;
        }
    }
}

// Stand-in for Xamarin.Essentials, written from the project's calls: the app's data folder, set by the host.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>The host names the data folder in this variable; it is read on every call.</summary>
        internal const string DataVariable = "BRIRAREL_DATA";

        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable(DataVariable);
                if (string.IsNullOrWhiteSpace(dir))
                {
                    var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    dir = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, "Brirarel");
                }
                return Directory.CreateDirectory(Path.GetFullPath(dir)).FullName;
            }
        }

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataDirectory, "cache")).FullName;
    }
}

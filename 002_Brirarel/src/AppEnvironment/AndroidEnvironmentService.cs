/*
 * Gives the Android app a lasting device identity and the location of its files folder. The
 * constructor reuses the GUID stored under the "user_id" preference, or creates and saves a new
 * one on first run, builds DeviceInfo from it with the device model and "Android", and logs it
 * with SessionId.
 */
using Android.OS;
using Core.Helpers;
using Core.Helpers.AppEnvironment;
using Core.Helpers.Logging;
using System;
using System.IO;

namespace Brirarel.AppEnvironment
{
    class AndroidEnvironmentService : BaseEnvironmentService
    {
        public AndroidEnvironmentService(ILogger logger)
            : base(logger)
        {
            if (Xamarin.Essentials.Preferences.ContainsKey("user_id"))
            {
                // If the stored text is not a valid GUID, TryParse leaves userId as Guid.Empty,
                // and that value goes into DeviceInfo.
                Guid.TryParse(Xamarin.Essentials.Preferences.Get("user_id", string.Empty), out var userId);
                DeviceInfo = new DeviceInfo(userId, Build.Model, "Android");
            }
            else
            {
                var newGuid = Guid.NewGuid();
                Xamarin.Essentials.Preferences.Set("user_id", newGuid.ToString());
                DeviceInfo = new DeviceInfo(newGuid, Build.Model, "Android");
            }
            logger.LogSysInfo($"{DeviceInfo}\n" +
                              $"\tSessionId = {SessionId}");
        }

        /// <summary>
        /// Evaluated on every access: the app-specific external files directory of the main
        /// activity.
        /// </summary>
        public override string AppFolderPath => MainActivity.Instance.GetExternalFilesDir(null).AbsolutePath;

        public override DeviceInfo DeviceInfo { get; }

        public override void CreateAppFilesFolderIfNotExist()
        {
            var path = AppFolderPath;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}

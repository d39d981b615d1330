/*
 * Checks and requests Xamarin.Essentials runtime permissions.
 */
using System;
using System.Threading.Tasks;
using Core.Helpers.Logging;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace Core.Helpers.Util
{
    public static class PermissionsExtensions
    {
        public static async Task<bool> IsPermissionGrantedAsync<TPermission>() where TPermission: BasePermission, new()
        {
            var permissionStatus = await Permissions.CheckStatusAsync<TPermission>();
            return permissionStatus == PermissionStatus.Granted;
        }

        /// <summary>
        /// Runs the check and, if needed, the request on the main thread, and awaits that work so
        /// result is set before it is returned. An already granted permission returns true without
        /// prompting; otherwise the user is asked, the new status is logged, and true means the
        /// status is Granted.
        /// </summary>
        public static async Task<bool> RequestForGrantingAsync<TPermission>(ILogger logger) where TPermission : BasePermission, new()
        {
            var result = false;

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (await IsPermissionGrantedAsync<TPermission>())
                {
                    result = true;
                    return;
                }

                var newPermissionStatus = await Permissions.RequestAsync<TPermission>();
                logger.LogInfo($"Permission {typeof(TPermission)} RequestAsync. New status is {newPermissionStatus}");
                result = newPermissionStatus == PermissionStatus.Granted;
            });

            return result;
        }
    }
}

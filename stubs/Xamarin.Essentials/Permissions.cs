// Stand-in for Xamarin.Essentials, written from the project's calls: this host grants no runtime
// permission, so every check and request answers Denied.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Denied);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Denied);

        public abstract class BasePermission
        {
        }

        public class StorageWrite : BasePermission
        {
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }
}

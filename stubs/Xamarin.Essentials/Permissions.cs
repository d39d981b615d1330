// Stand-in for Xamarin.Essentials, written from the project's calls: this host grants no runtime
// permission, so every check answers Denied and a request what the user answers (Denied).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Denied);

        /// <summary>What the user answers to a request on this host: Denied unless set.</summary>
        public static PermissionStatus RequestAnswer { get; set; } = PermissionStatus.Denied;

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(RequestAnswer);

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

// Stands in for Plugin.Permissions: the headless phone has granted every permission the app asks for.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    public enum Permission { Unknown, Calendar, Camera, Contacts, Location, Microphone, Phone, Photos, Reminders, Sensors, Sms, Storage, Speech, LocationAlways, LocationWhenInUse, MediaLibrary }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
    }
}

namespace Plugin.Permissions
{
    public class BasePermission
    {
        public BasePermission(Permission permission) => Permission = permission;
        public Permission Permission { get; }
        /// <summary>
        /// Both methods give Granted at once and never show a prompt. The plugin instead reads the
        /// platform's current status, and on a request it asks the user.
        /// </summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync() => Task.FromResult(PermissionStatus.Granted);
        public Task<PermissionStatus> RequestPermissionAsync() => Task.FromResult(PermissionStatus.Granted);
    }

    public class CameraPermission : BasePermission { public CameraPermission() : base(Permission.Camera) { } }
    public class StoragePermission : BasePermission { public StoragePermission() : base(Permission.Storage) { } }
    public class LocationPermission : BasePermission { public LocationPermission() : base(Permission.Location) { } }
    public class LocationAlwaysPermission : BasePermission { public LocationAlwaysPermission() : base(Permission.LocationAlways) { } }
    public class LocationWhenInUsePermission : BasePermission { public LocationWhenInUsePermission() : base(Permission.LocationWhenInUse) { } }
    public class MicrophonePermission : BasePermission { public MicrophonePermission() : base(Permission.Microphone) { } }

    public static class CrossPermissions
    {
        public static bool IsSupported => true;
        public static IPermissions Current { get; } = new PermissionsImplementation();
    }

    sealed class PermissionsImplementation : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => new T().CheckPermissionStatusAsync();
        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => new T().RequestPermissionAsync();
    }
}

// Stand-ins for XLabs (Ioc, Platform.Device, Platform.Services), Plugin.Permissions and
// Plugin.CurrentActivity, none of which is served by NuGet: called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using XLabs.Platform.Services;

namespace XLabs.Ioc
{
    public interface IResolver
    {
        T Resolve<T>() where T : class;
    }

    public class SimpleContainer : IResolver
    {
        readonly Dictionary<Type, Func<IResolver, object>> _registrations = new Dictionary<Type, Func<IResolver, object>>();

        public SimpleContainer Register<T>(Func<IResolver, T> create) where T : class
        {
            _registrations[typeof(T)] = create;
            return this;
        }

        public IResolver GetResolver() => this;

        public T Resolve<T>() where T : class =>
            _registrations.TryGetValue(typeof(T), out var create) ? (T)create(this) : null;
    }

    public static class Resolver
    {
        static IResolver _resolver;

        public static bool IsSet => _resolver != null;

        public static void SetResolver(IResolver resolver) => _resolver = resolver;

        public static T Resolve<T>() where T : class => _resolver.Resolve<T>();
    }
}

namespace XLabs.Platform.Services
{
    public interface INetwork { }
}

namespace XLabs.Platform.Device
{
    public interface IDisplay { }

    public interface IDevice
    {
        string Name { get; }
        IDisplay Display { get; }
        INetwork Network { get; }
    }

    /// <summary>The stand-in phone.</summary>
    public class AndroidDevice : IDevice, IDisplay, INetwork
    {
        public static IDevice CurrentDevice { get; } = new AndroidDevice();

        public string Name => "Stand-in phone";
        public IDisplay Display => this;
        public INetwork Network => this;
    }
}

namespace Plugin.CurrentActivity
{
    public class CurrentActivity
    {
        public Android.App.Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static CurrentActivity Current { get; } = new CurrentActivity();
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Camera, Microphone }

    public enum PermissionStatus { Denied, Granted }

    public interface IPermissions
    {
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;
    }

    /// <summary>Asks the current activity; the request is answered only by OnRequestPermissionsResult.</summary>
    public class PermissionsImplementation : IPermissions
    {
        const int RequestCode = 24;
        static readonly Dictionary<Permission, string> AndroidNames = new Dictionary<Permission, string>
        {
            { Permission.Camera, "android.permission.CAMERA" },
            { Permission.Microphone, "android.permission.RECORD_AUDIO" },
        };

        TaskCompletionSource<Dictionary<Permission, PermissionStatus>> _pending;

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>
        /// Unlike Plugin.Permissions, which first checks each permission and returns at once when
        /// all are already granted, this stub always asks the activity and waits for
        /// OnRequestPermissionsResult.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            _pending = new TaskCompletionSource<Dictionary<Permission, PermissionStatus>>();
            var pending = _pending.Task;
            CurrentActivity.CrossCurrentActivity.Current.Activity.RequestPermissions(permissions.Select(p => AndroidNames[p]).ToArray(), RequestCode);
            return pending;
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode != RequestCode || _pending == null)
                return;
            var results = new Dictionary<Permission, PermissionStatus>();
            for (int i = 0; i < permissions.Length; i++)
                results[AndroidNames.First(n => n.Value == permissions[i]).Key] =
                    grantResults[i] == Android.Content.PM.Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied;
            var pending = _pending;
            _pending = null;
            pending.SetResult(results);
        }
    }
}

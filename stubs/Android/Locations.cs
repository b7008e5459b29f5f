// Stand-in for Android.Locations and Android.Hardware.Camera: the phone's location hardware and
// cameras. Its providers "gps" and "network" have the on/off switches that the user (the host)
// sets; a fix from the host reaches the listeners of enabled providers.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.Locations
{
    public enum Accuracy { NoRequirement = 0, Fine = 1, Coarse = 2 }

    public enum Power { NoRequirement = 0, Low = 1, Medium = 2, High = 3 }

    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Bearing { get; set; }
        public float Speed { get; set; }
        public float Accuracy { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, [Android.Runtime.GeneratedEnum] Availability status, Bundle extras);
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        static readonly LocationManager Phone = new LocationManager();

        readonly Dictionary<string, bool> _enabled = new Dictionary<string, bool> { { GpsProvider, true }, { NetworkProvider, true } };
        readonly List<KeyValuePair<string, ILocationListener>> _listeners = new List<KeyValuePair<string, ILocationListener>>();

        public static LocationManager FromContext(Context context) => Phone;

        public bool IsProviderEnabled(string provider) => _enabled[provider];

        /// <summary>The user switches a provider on or off in the phone's settings.</summary>
        public void SetProviderEnabled(string provider, bool enabled) => _enabled[provider] = enabled;

        /// <summary>Fine accuracy prefers GPS, coarse the network; the other one comes second.</summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            var order = criteria.Accuracy == Accuracy.Fine
                ? new[] { GpsProvider, NetworkProvider }
                : new[] { NetworkProvider, GpsProvider };
            return order.FirstOrDefault(p => !enabledOnly || _enabled[p]);
        }

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            _listeners.Add(new KeyValuePair<string, ILocationListener>(provider, listener));
        }

        public void RemoveUpdates(ILocationListener listener) => _listeners.RemoveAll(l => l.Value == listener);

        /// <summary>A fix arrives from the hardware.</summary>
        public void Deliver(Location location)
        {
            foreach (var listener in _listeners.Where(l => _enabled[l.Key]).ToList())
                listener.Value.OnLocationChanged(location);
        }
    }
}

namespace Android.Hardware
{
    public enum CameraFacing { Back = 0, Front = 1 }

    /// <summary>
    /// The phone's cameras by id: a back camera (id 0) and a front camera (id 1), unless the
    /// caller that plays the phone fits others.
    /// </summary>
    public class Camera : Java.Lang.Object
    {
        public static CameraFacing[] Facings { get; set; } = { CameraFacing.Back, CameraFacing.Front };

        public static int NumberOfCameras => Facings.Length;

        public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo) =>
            cameraInfo.Facing = Facings[cameraId];

        public class CameraInfo : Java.Lang.Object
        {
            public CameraFacing Facing { get; set; }
        }
    }
}

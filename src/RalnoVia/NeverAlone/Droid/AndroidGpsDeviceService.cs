/*
 * Creates the Android GPS device service, makes it the shared GpsDeviceService.Current, and
 * registers an AndroidLocationWatcher when it is constructed.
 */
using Renriro.LocationServices.Droid;
using RalnoVia.NeverAlone.Devices;

namespace RalnoVia.NeverAlone.Droid
{
    public class AndroidGpsDeviceService : GpsDeviceService
    {
        public static AndroidGpsDeviceService Initialize()
        {
            AndroidGpsDeviceService service = new AndroidGpsDeviceService();
            GpsDeviceService.Current = service;
            return service;
        }

        /// <summary>
        /// Private, so Initialize is the only way in; each call registers another watcher.
        /// </summary>
        private AndroidGpsDeviceService() : base()
        {
            Renriro.LocationServices.LocationServicesManager.RegisterWatcherService(new AndroidLocationWatcher());
        }
    }
}

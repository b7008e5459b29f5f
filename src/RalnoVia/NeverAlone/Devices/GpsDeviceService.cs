/*
 * Keeps the latest location fix from the shared watcher and tells listeners when it changes. Each
 * fix replaces Position before PositionChanged fires, so handlers read the new value. Position
 * stays null until the first fix.
 */
using System;
using Renriro.LocationServices;

namespace RalnoVia.NeverAlone.Devices
{
    /// <summary>
    /// Keeps the latest position from the registered location watcher.
    /// </summary>
    public class GpsDeviceService
    {
        /// <summary>
        /// Both this setter and the constructor are protected, so Current stays null until a
        /// derived class sets it.
        /// </summary>
        public static GpsDeviceService Current { get; protected set; }

        protected GpsDeviceService()
        {
        }

        public LocationChangedEventArgs Position { get; private set; }

        public event EventHandler PositionChanged;

        public void StartMonitoring()
        {
            var watcher = LocationServicesManager.Watcher;
            watcher.LocationChanged += OnLocationChanged;
            watcher.Start();
        }

        void OnLocationChanged(object sender, LocationChangedEventArgs e)
        {
            Position = e;
            PositionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

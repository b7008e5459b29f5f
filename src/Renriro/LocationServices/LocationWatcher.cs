/*
 * Base for platform location sources. A derived class reports each fix through
 * RaiseLocationChanged, which packs the seven readings into a LocationChangedEventArgs and raises
 * LocationChanged to the subscribers synchronously, on the caller's thread. Start and Stop do
 * nothing unless overridden, and each platform must supply IsServiceAvailable.
 */
using System;

namespace Renriro.LocationServices
{
    /// <summary>
    /// A platform's source of location fixes.
    /// </summary>
    public abstract class LocationWatcher
    {
        public event EventHandler<LocationChangedEventArgs> LocationChanged;

        public abstract bool IsServiceAvailable { get; }

        public virtual void Start()
        {
        }

        public virtual void Stop()
        {
        }

        protected void RaiseLocationChanged(double latitude, double longitude, double altitude, double course,
            double speed, double horizontalAccuracy, double verticalAccuracy)
        {
            // Each fix gets its own args object, which all subscribers of that fix share; because
            // its setters are public, a change one subscriber makes is seen by the next.
            LocationChanged?.Invoke(this, new LocationChangedEventArgs
            {
                Latitude = latitude,
                Longitude = longitude,
                Altitude = altitude,
                Course = course,
                Speed = speed,
                HorizontalAccuracy = horizontalAccuracy,
                VerticalAccuracy = verticalAccuracy
            });
        }
    }

    public class LocationChangedEventArgs : EventArgs
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Course { get; set; }
        public double Speed { get; set; }
        public double HorizontalAccuracy { get; set; }
        public double VerticalAccuracy { get; set; }
    }
}

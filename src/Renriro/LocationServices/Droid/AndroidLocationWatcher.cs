/*
 * Wraps Android's LocationManager as a LocationWatcher. Fixes from the listener are forwarded
 * through RaiseLocationChanged. Start registers that listener with the best enabled provider
 * matching coarse, medium-power criteria, and Stop unregisters it. Availability depends only on
 * the GPS provider being enabled. Dispose nulls the manager, so Start, Stop and IsServiceAvailable
 * must not be called afterwards.
 */
using System;
using Android.Locations;
using Java.Lang;

namespace Renriro.LocationServices.Droid
{
    public class AndroidLocationWatcher : LocationWatcher, IDisposable
    {
        Android.Locations.LocationManager _coreLocationManager;
        AndroidLocationListener _locationListener;

        readonly Criteria _locationCriteria = new Android.Locations.Criteria()
        {
            Accuracy = Accuracy.Coarse,
            PowerRequirement = Power.Medium

        };

        public AndroidLocationWatcher()
        {
            _coreLocationManager = Android.Locations.LocationManager.FromContext(Android.App.Application.Context);
            // The fix's Accuracy value is passed in two argument positions.
            _locationListener = new AndroidLocationListener(location =>
                RaiseLocationChanged(
                    location.Latitude,
                    location.Longitude,
                    location.Altitude,
                    location.Bearing,
                    location.Speed,
                    location.Accuracy,
                    location.Accuracy
                )
            );
        }

        internal Android.Locations.LocationManager NativeLocationManager
        {
            get
            {
                return _coreLocationManager;
            }
        }

        /// <summary>
        /// Updates are removed before the manager is released so the listener stops receiving
        /// fixes.
        /// </summary>
        void IDisposable.Dispose()
        {
            _coreLocationManager.RemoveUpdates(_locationListener);
            _coreLocationManager.Dispose();
            _coreLocationManager = null;

        }

        public override bool IsServiceAvailable
        {
            get
            {
                return _coreLocationManager.IsProviderEnabled(LocationManager.GpsProvider);
            }
        }

        public override void Start()
        {
            // GPS must be enabled even though the chosen provider may be another one. If GPS is
            // off, no updates are requested, but base.Start still runs.
            if (_coreLocationManager.IsProviderEnabled(LocationManager.GpsProvider))
            {
                // Passing true limits the search to enabled providers, and the call returns null
                // when none match.
                var bestProvider = _coreLocationManager.GetBestProvider(_locationCriteria, true);
                if (bestProvider != null)
                {
                    try
                    {
                        // Updates arrive at most every 3000 ms and only after a move of at least 1
                        // metre.
                        _coreLocationManager.RequestLocationUpdates(bestProvider, 3000, 1, _locationListener);
                    }
                    catch (System.Exception ex)
                    {
                        // The exception is logged and swallowed, so base.Start runs even when
                        // registration fails.
                        Android.Util.Log.Debug("exception", ex.Message);
                    }


                }
            }
            base.Start();
        }

        public override void Stop()
        {
            _coreLocationManager.RemoveUpdates(_locationListener);
            base.Stop();
        }
    }
}

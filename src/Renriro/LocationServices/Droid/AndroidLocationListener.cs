/*
 * Adapts Android's ILocationListener to a managed delegate. Each location fix goes unchanged to
 * the handler given at construction, and provider enable, disable and status events are ignored.
 * It derives from Java.Lang.Object so LocationManager can hold it as a Java peer.
 */
using System;
using Android.Locations;
using Android.OS;
using Java.Lang;

namespace Renriro.LocationServices.Droid
{
    class AndroidLocationListener : Java.Lang.Object, ILocationListener
    {
        readonly Action<Location> _onLocationChangedHandler;

        public AndroidLocationListener(Action<Location> onLocationChangedHandler)
        {
            // A null handler is rejected here because OnLocationChanged calls it without a check.
            if (onLocationChangedHandler == null)
            {
                throw new ArgumentNullException();
            }
            _onLocationChangedHandler = onLocationChangedHandler;
        }

        #region ILocationListener members

        public void OnLocationChanged(Location location)
        {
            _onLocationChangedHandler(location);
        }

        public void OnProviderDisabled(string provider)
        {

        }

        public void OnProviderEnabled(string provider)
        {

        }

        public void OnStatusChanged(string provider, [Android.Runtime.GeneratedEnum] Availability status, Bundle extras)
        {

        }
        #endregion
    }
}

/*
 * Android listener that turns the first location fix into a Position for the shared geolocation
 * code. The single TaskCompletionSource is the only state: whichever of OnLocationChanged or
 * Cancel settles it first runs the callback. Provider and status events do nothing, so a disabled
 * provider leaves Task waiting until Cancel.
 */
using System;
using System.Threading.Tasks;
using Android.Locations;
using Android.OS;
using JalnoTo.Services.Geolocation;
using Location = Android.Locations.Location;

namespace JalnoTo.Droid.GeoLocalitation
{
    /// <summary>
    /// Waits for a single location: the first one completes Task and calls finishedCallback, which
    /// stops the updates; Cancel cancels Task the same way. Later calls change nothing.
    /// </summary>
    public class GeolocationSingleListener : ILocationListener
    {
        private readonly TaskCompletionSource<Position> _completionSource = new TaskCompletionSource<Position>();
        private readonly Action _finishedCallback;

        /// <summary>
        /// finishedCallback must not be null, because both OnLocationChanged and Cancel invoke it
        /// without a check.
        /// </summary>
        public GeolocationSingleListener(Action finishedCallback)
        {
            _finishedCallback = finishedCallback;
        }

        public Task<Position> Task
        {
            get { return _completionSource.Task; }
        }

        public IntPtr Handle { get; private set; }

        public void OnLocationChanged(Location location)
        {
            // Only latitude and longitude are copied into Position; the rest of the fix is
            // dropped.
            if (_completionSource.TrySetResult(new Position { Latitude = location.Latitude, Longitude = location.Longitude }))
                _finishedCallback();
        }

        public void Cancel()
        {
            if (_completionSource.TrySetCanceled())
                _finishedCallback();
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
        }

        public void Dispose()
        {
        }
    }
}

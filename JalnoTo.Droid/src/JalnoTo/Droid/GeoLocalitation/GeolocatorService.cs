/*
 * Android location source for IGeolocatorService, registered with the Xamarin.Forms
 * DependencyService and backed by the system LocationManager. The constructor collects every
 * provider except the passive one. Geolocation counts as available when at least one provider
 * exists, and as enabled when at least one is switched on. GetPositionAsync registers a new
 * single-shot listener with all those providers and returns that listener's task. The listener
 * receives RemoveUpdates to unregister itself, and CancelLocation cancels the most recent
 * listener.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Location = Android.Locations.Location;
using JalnoTo.Services.Geolocation;
[assembly: Xamarin.Forms.Dependency(typeof(JalnoTo.Droid.GeoLocalitation.GeolocatorService))]

namespace JalnoTo.Droid.GeoLocalitation
{
    public class GeolocatorService : IGeolocatorService, ILocationListener
    {
        private readonly LocationManager _manager;
        private string[] _providers;
        private readonly Position _position;
        private readonly TaskCompletionSource<Position> _completionSource = new TaskCompletionSource<Position>(); 
        private TaskCompletionSource<Position> tcs;
        private GeolocationSingleListener singleListener;

        public GeolocatorService()
        {
            _position = new Position();
            _manager =
                (LocationManager)
                    Application.Context.GetSystemService(Context.LocationService);
            // GetProviders(false) lists disabled providers too, which is why IsGeolocationEnabled
            // checks each provider separately.
            _providers =
                _manager.GetProviders(false)
                    .Where(s => s != LocationManager.PassiveProvider)
                    .ToArray();

        }
      
        public bool IsGeolocationAvailable
        {
            get { return _providers.Length > 0; }
        }

        public bool IsGeolocationEnabled
        {
            get { return _providers.Any(_manager.IsProviderEnabled); }
        }

        // One position from the first provider that reports, then the listener stops listening.
        public Task<Position> GetPositionAsync()
        {
            // Each call replaces singleListener, so RemoveUpdates and CancelLocation act only on
            // the latest request.
            singleListener = new GeolocationSingleListener(RemoveUpdates);
            foreach (var provider in _providers)
                _manager.RequestLocationUpdates(provider, 0, 0, singleListener);
            return singleListener.Task;
        }

        
        public void Dispose()
        {
            _manager.Dispose();
            _providers = null;
        }

        public IntPtr Handle { get; private set; }

        public void OnLocationChanged(Location location)
        {
            // Only the first location update goes through; later ones find the task completed.
            _completionSource.TrySetResult(new Position
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude
            });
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

        /// <summary>
        /// Callback handed to the single listener. It unregisters singleListener from the
        /// LocationManager, which removes it from every provider it was registered with.
        /// </summary>
        void RemoveUpdates()
        {
            for (int i = 0; i < _providers.Length; i++)
            {
                _manager.RemoveUpdates(singleListener);
            }
        }

        public double DesiredAccuracy { get; set; }

        public void CancelLocation()
        {
            singleListener?.Cancel();
        }
    }
}

/*
 * Opens a map app at a point by starting a view intent with a geo: URI built from the coordinates
 * and a text label.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using JalnoTo.Services.Geolocation;
using Xamarin.Forms;
using System.Globalization;
[assembly: Dependency(typeof(JalnoTo.Droid.GeoLocalitation.MapService))]

namespace JalnoTo.Droid.GeoLocalitation
{
    public class MapService : IMapService
    {
        public async Task OpenGeolocalitation(double longitude, double latitude, string description)
        {
            // Invariant culture keeps the dot as decimal separator. Under a comma culture, 40.5
            // would become "40,5" and split the lat,lon pair wrongly.
            string lon = longitude.ToString(CultureInfo.InvariantCulture);
            string lat = latitude.ToString(CultureInfo.InvariantCulture);

            // Latitude comes before longitude; the description, URL-encoded, in brackets becomes
            // the label.
            var geoUri = Android.Net.Uri.Parse("geo:0,0?q=" + lat + "," + lon + "(" + System.Uri.EscapeDataString(description) + ")");
            var mapIntent = new Intent(Intent.ActionView, geoUri);

            Forms.Context.StartActivity(mapIntent);
        }
    }
}

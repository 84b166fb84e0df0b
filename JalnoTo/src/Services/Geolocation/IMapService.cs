/*
 * Contract for opening a map at coordinates with a description; longitude comes before latitude.
 */
using System.Threading.Tasks;

namespace JalnoTo.Services.Geolocation
{
    public interface IMapService
    {
        Task OpenGeolocalitation(double longitude, double latitude, string description);
    }
}

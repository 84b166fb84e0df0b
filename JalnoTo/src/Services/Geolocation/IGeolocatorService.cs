/*
 * Contract for reading device position: availability and enabled flags, an async position fetch,
 * and cancellation.
 */
using System.Threading.Tasks;

namespace JalnoTo.Services.Geolocation
{
    public interface IGeolocatorService
    {
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }

        Task<Position> GetPositionAsync();

        void CancelLocation();

    }
}

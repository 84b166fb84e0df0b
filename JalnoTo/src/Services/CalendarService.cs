/*
 * Registers CalendarService with the Xamarin.Forms dependency service and wraps the race calendar
 * REST calls. Each method builds a relative URL, awaits the inherited GetAsync and passes the JSON
 * text to the inherited DeserializeObject, producing whatever type T the caller chooses. SetToken
 * only writes the inherited Token property, and none of these methods read that property directly.
 */
[assembly: Xamarin.Forms.Dependency(typeof(JalnoTo.Services.CalendarService))]
namespace JalnoTo.Services
{
    using Dralelor.Core.Interfaces;
    using Dralelor.Core.Interfaces.Models;
    using System;
    using System.Threading.Tasks;

    public class CalendarService : RestServiceBase, ICalendarService, IAuthService
    {
        public void SetToken(string token)
        {
            this.Token = token;
        }

        public async Task<T> GetCalendarRaces<T>(int page)
        {
            var json = await GetAsync(string.Format("races/calendar/{0}", page));
            return DeserializeObject<T>(json);

        }
        public async Task<T> GetCalendarFilter<T>(int page, IFilter filter)
        {
            string json = "";
            // Interpolating the bool true yields "True", so the query starts as, for example,
            // Races/Search/2?IsCalendar=True, and each filter is appended with '&'.
            var url = $"Races/Search/{page}?IsCalendar={true}";

            if (filter != null)
            {
                // Filter values are URL-encoded, so spaces, '&' or '=' in a name or region stay in
                // their value. A null filter sends only the page and IsCalendar.
                if (!string.IsNullOrEmpty(filter.Country)) url += $"&Country={Uri.EscapeDataString(filter.Country)}";
                if (!string.IsNullOrEmpty(filter.Month))   url += $"&Month={Uri.EscapeDataString(filter.Month)}";
                if (!string.IsNullOrEmpty(filter.Province))url += $"&Province={Uri.EscapeDataString(filter.Province)}";
                if (!string.IsNullOrEmpty(filter.Name)) url += $"&Name={Uri.EscapeDataString(filter.Name)}";
                if (!string.IsNullOrEmpty(filter.Region)) url += $"&Region={Uri.EscapeDataString(filter.Region)}";
                if (!string.IsNullOrEmpty(filter.Type)) url += $"&Type={Uri.EscapeDataString(filter.Type)}";
                if (!string.IsNullOrEmpty(filter.Year)) url += $"&Year={Uri.EscapeDataString(filter.Year)}";
                // Distances of zero or less are left out, so zero means no bound. For example,
                // MinDistance 5 with MaxDistance 0 adds only &MinDistance=5.
                if (filter.MaxDistance > 0) url += $"&MaxDistance={ filter.MaxDistance}";
                if (filter.MinDistance > 0) url += $"&MinDistance={ filter.MinDistance}";
            }

            json = await GetAsync(url);
            return DeserializeObject<T>(json);

        }

        public async Task<T> GetCalendarRacesDetail<T>(int id)
        {
            // This follows the same fetch-and-deserialize path as the other methods, keyed by race
            // id instead of by page.
            var json = await  GetAsync(string.Format("races/{0}", id));
            return DeserializeObject<T>(json);
        }
    }
}

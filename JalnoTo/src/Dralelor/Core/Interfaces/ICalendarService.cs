/*
 * Calendar race queries by page, by filter or by race id, returned as the caller's type T.
 */
using System.Threading.Tasks;
using Dralelor.Core.Interfaces.Models;

namespace Dralelor.Core.Interfaces
{
    public interface ICalendarService : IAuthService
    {
        Task<T> GetCalendarRaces<T>(int page);
        Task<T> GetCalendarFilter<T>(int page, IFilter filter);
        Task<T> GetCalendarRacesDetail<T>(int id);
    }
}

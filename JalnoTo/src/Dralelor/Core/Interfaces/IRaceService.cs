/*
 * Race lookups, comments and ratings. Every call returns the caller's chosen type T, and SetToken
 * from IAuthService gives the token the service sends with its requests.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dralelor.Core.Interfaces
{
    public interface IRaceService : IAuthService
    {
        Task<T> GetNearRaces<T>(double latitude, double longitude, int page);
        Task<T> GetAllRaces<T>(int page);
        Task<T> GetRace<T>(int id);
        /// <summary>
        /// Here the filter is a list of strings rather than an IFilter.
        /// </summary>
        Task<T> GetFiltredRaces<T>(int page, List<string> filter);
        Task<T> GetFiltredByText<T>(int page, string text, List<string> filter);
        Task<T> GetComments<T>(int id, int page);
        Task<T> AddComments<T>(string content, int cursaId);
        Task<T> GetValoration<T>(int id);
        /// <summary>
        /// One rating of race idCursa is sent as six separate scores.
        /// </summary>
        Task<T> AddValoration<T>(int idCursa, double organization, double ambient, double price,
            double services, double tour, double difficulty);
    }
}

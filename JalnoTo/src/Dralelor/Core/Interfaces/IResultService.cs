/*
 * Race results, race editions, runner results and statistics. Most calls are paged and return the
 * caller's type T.
 */
using System.Threading.Tasks;
using Dralelor.Core.Interfaces.Models;

namespace Dralelor.Core.Interfaces
{
    public interface IResultService : IAuthService
    {
        Task<T> GetAllRacesResults<T>(int page);
        Task<T> SearchResultByText<T>(int page, string text);
        Task<T> GetRaceResult<T>(int id, int page);
        Task<T> GetRaceEditions<T>(int id);
        /// <summary>
        /// A runner is identified here by a string id, unlike the int race ids.
        /// </summary>
        Task<T> GetRunnerResults<T>(string id, int page);
        Task<T> GetRaceResultsFiltredByText<T>(int page, IFilter filter);
        Task<T> GetAllResults<T>(int page);
        Task<T> SearchResults<T>(string name, int page);
        Task<T> GetStatistics<T>(int id, int maxDetails);
    }
}

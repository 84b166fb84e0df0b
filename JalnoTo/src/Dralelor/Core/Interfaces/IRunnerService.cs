/*
 * Paged runner listing and search by name, returned as type T.
 */
using System.Threading.Tasks;

namespace Dralelor.Core.Interfaces
{
    public interface IRunnerService : IAuthService
    {
        Task<T> GetAllRunners<T>(int page);
        Task<T> GetRunner<T>(string name, int page);
    }
}

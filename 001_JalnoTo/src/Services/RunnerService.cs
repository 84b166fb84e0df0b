using Dralelor.Core.Interfaces;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(JalnoTo.Services.RunnerService))]
namespace JalnoTo.Services
{
public class RunnerService : RestServiceBase , IRunnerService, IAuthService
    {
        /// <summary>
        /// Replaces the token used for later authenticated requests.
        /// </summary>
        public void SetToken(string token)
        {
            Token = token;
        } 

            
        public async Task<T> GetAllRunners<T>(int page)
        {

            var value = await GetAsync($"Runners/{page}");
            return DeserializeObject<T>(value);
        }

        /// <summary>
        /// The name is placed into the URL path unescaped, so a slash or other reserved character
        /// in it changes which route is requested.
        /// </summary>
        public async Task<T> GetRunner<T>(string name, int page)
        {

            var value = await GetAsync($"Runners/{name}/{page}");
            return DeserializeObject<T>(value);
        }
}
}

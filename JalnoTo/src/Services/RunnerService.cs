using Dralelor.Core.Interfaces;
using System;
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
        /// The name is escaped into its own path segment, so a slash or other reserved character
        /// in it stays part of the name.
        /// </summary>
        public async Task<T> GetRunner<T>(string name, int page)
        {

            var value = await GetAsync($"Runners/{Uri.EscapeDataString(name)}/{page}");
            return DeserializeObject<T>(value);
        }
}
}

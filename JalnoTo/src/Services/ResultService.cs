/*
 * Fetches race results, race searches, editions, runner results and statistics from a REST API.
 * Each method builds a relative path with the page or id values, awaits the inherited GetAsync and
 * deserializes the JSON into whatever type T the caller asks for. The assembly attribute registers
 * the class with Xamarin.Forms DependencyService. SetToken writes the Token member inherited from
 * RestServiceBase.
 */
using System;
using System.Threading.Tasks;
using Dralelor.Core.Interfaces;
using Dralelor.Core.Interfaces.Models;

[assembly: Xamarin.Forms.Dependency(typeof(JalnoTo.Services.ResultService))]
namespace JalnoTo.Services
{
	public class ResultService : RestServiceBase,IResultService, IAuthService
	{

		public void SetToken(string token)
		{
			Token = token;
		}

		public async Task<T> GetAllRacesResults<T>(int page)
		{
			var json = await GetAsync(String.Format("results/races/{0}", page));

			return DeserializeObject<T>(json);
		}

		public async Task<T> SearchResultByText<T> (int page, string text)
		{
			// Uri.EscapeDataString keeps spaces, ampersands and similar characters in the text
			// from breaking the query string, so "Costa Run" becomes "Costa%20Run".
			string uri = string.Format("races/search/{0}?Name={1}", page,Uri.EscapeDataString(text));

			var json = await GetAsync(uri);

			return DeserializeObject<T>(json);
		}

		public async Task<T> GetRaceResult<T>(int id, int page)
		{
			var json = await GetAsync(String.Format("results/races/{0}/{1}", id, page));

			return DeserializeObject<T>(json);
		}

		public async Task<T> GetRaceEditions<T>(int id)
		{
			var json = await GetAsync(String.Format("races/editions/{0}", id));

			return DeserializeObject<T>(json);
		}

		public async Task<T> GetRunnerResults<T>(string id, int page)
		{
			var json = await GetAsync(String.Format("Results/Runner/{0}/{1}", id, page));

			return DeserializeObject<T>(json);
		}

		public async Task<T> GetRaceResultsFiltredByText<T>(int page, IFilter filter)
		{
			var json = "";
			// Formatting false gives "IsCalendar=False". With a null filter the query holds only
			// this flag, so page 2 requests "Races/Search/2?IsCalendar=False".
			var uri = String.Format("Races/Search/{0}?IsCalendar={1}", page, false);
			if (filter != null) {
				// A text criterion is added only when it is non-empty, so Country "Spain" on page
				// 2 gives "Races/Search/2?IsCalendar=False&Country=Spain".
				if (!String.IsNullOrEmpty(filter.Country)) {
					uri += "&Country=" + Uri.EscapeDataString(filter.Country);
				}
				if (!String.IsNullOrEmpty(filter.Month)) {
					uri += "&Month=" + Uri.EscapeDataString(filter.Month);
				}
				if (!String.IsNullOrEmpty(filter.Province)) {
					uri += "&Province=" + Uri.EscapeDataString(filter.Province);
				}
				if (!String.IsNullOrEmpty(filter.Name)) {
					uri += "&Name="+ Uri.EscapeDataString(filter.Name);
				}
				if (!String.IsNullOrEmpty(filter.Region)) {
					uri += "&Region=" + Uri.EscapeDataString(filter.Region);
				}
				if (!String.IsNullOrEmpty(filter.Type)) {
					uri += "&Type=" + Uri.EscapeDataString(filter.Type);
				}
				if (!String.IsNullOrEmpty(filter.Year)) {
					uri += "&Year=" + Uri.EscapeDataString(filter.Year);
				}
				// The distance bounds are added only when greater than zero, so a value of 0 or
				// less means no bound.
				if (filter.MaxDistance > 0) {
					uri += "&MaxDistance=" + filter.MaxDistance;
				}
				if (filter.MinDistance > 0) {
					uri += "&MinDistance=" + filter.MinDistance;
				}
			}
			json = await GetAsync(uri);

			return DeserializeObject<T>(json);
		}


		public async Task<T> GetAllResults<T>(int page)
		{
			var json = await GetAsync(String.Format("results/{0}", page));

			return DeserializeObject<T>(json);
		}

		public async Task<T> SearchResults<T>(string name, int page)
		{
			// Here the name is escaped into a path segment rather than a query parameter.
			var json = await GetAsync(String.Format("Results/search/{0}/{1}", Uri.EscapeDataString(name), page));

			return DeserializeObject<T>(json);
		}

		public async Task<T> GetStatistics<T>(int id, int maxDetails)
		{
			var json = await GetAsync(String.Format("Results/Statistics/{0}/{1}", id, maxDetails));

			return DeserializeObject<T>(json);
		}
	}
}

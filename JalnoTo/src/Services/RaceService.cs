/*
 * Calls a REST API for races and their comments and ratings, building relative URIs for the
 * inherited GetAsync and PostAsync calls and handing each reply to DeserializeObject as whatever
 * type T the caller asks for. The assembly attribute above registers the class with the
 * Xamarin.Forms dependency service. Apostrophes in comment text are written as &#039; on the way
 * out and turned back on the way in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dralelor.Core.Interfaces;
using JalnoTo.Models;

[assembly: Xamarin.Forms.Dependency(typeof(JalnoTo.Services.RaceService))]
namespace JalnoTo.Services
{
    public class RaceService : RestServiceBase, IRaceService, IAuthService
    {
        /// <summary>
        /// Keeps the token in the inherited Token property, so it stays set for later calls on this
        /// same instance.
        /// </summary>
        public void SetToken(string token)
        {
            Token = token;
        }

        public async Task<T> GetNearRaces<T>(double latitude, double longitude, int page)
        {
            // Invariant culture keeps a dot as the decimal mark whatever the device locale, so
            // latitude 41.5, longitude 2.1 and page 0 give "Races/Near/41.5/2.1/0".
            var uri = string.Format("Races/Near/{0}/{1}/{2}", latitude.ToString(CultureInfo.InvariantCulture),
                longitude.ToString(CultureInfo.InvariantCulture), page);
            var response = await GetAsync(uri);
            return DeserializeObject<T>(response);
        }

        public async Task<T> GetAllRaces<T>(int page)
        {
            // For example, page 3 gives "Races?page=3".
            var response = await GetAsync(string.Format("Races?page={0}", page));
            return DeserializeObject<T>(response);
        }

        public async Task<T> GetRace<T>(int id)
        {
            var response = await GetAsync(string.Format("Races/{0}", id));
            return DeserializeObject<T>(response);
        }

        public async Task<T> GetFiltredRaces<T>(int page, List<string> filter)
        {
            // The filter list is positional, not in query order: indices 0-3 are country, region,
            // province, type; 6 and 7 are year and month; 4 and 5 are min and max distance. The
            // list needs at least eight entries, and values are URL-encoded.
            filter = filter.Select(WebUtility.UrlEncode).ToList();
            // Placeholders {5} to {8} take filter[6], filter[7], filter[4] and filter[5] in that
            // order, so empty entries still leave their keys in place, as in "Country=&".
            var uri = string.Format(
                "races/search?page={0}&Country={1}&Region={2}&Province={3}&Type={4}&Year={5}&Month={6}&MinDistance={7}&MaxDistance={8}",
                page, filter[0], filter[1], filter[2], filter[3], filter[6], filter[7], filter[4], filter[5]);
            var response = await GetAsync(uri);
            return DeserializeObject<T>(response);
        }

        public async Task<T> GetFiltredByText<T>(int page, string text, List<string> filter)
        {
            // Same positional filter layout as GetFiltredRaces; the search text goes into the path
            // as placeholder {9}, escaped as a path segment.
            filter = filter.Select(WebUtility.UrlEncode).ToList();
            // {9} sits in the path but is the last argument. Uri.EscapeDataString turns "a b" into
            // "a%20b" and throws on a null text.
            var uri = string.Format(
                "races/search/{9}?page={0}&Country={1}&Region={2}&Province={3}&Type={4}&Year={5}&Month={6}&MinDistance={7}&MaxDistance={8}",
                page, filter[0], filter[1], filter[2], filter[3], filter[6], filter[7], filter[4], filter[5], Uri.EscapeDataString(text));
            var response = await GetAsync(uri);
            return DeserializeObject<T>(response);
        }

        public async Task<T> GetComments<T>(int id, int page)
        {
            // For example, id 5 and page 2 give "Races/Comment/5/2".
            var response = await GetAsync("Races/Comment/" + id + "/" + page);
            // Comments are stored with apostrophes as the HTML entity &#039;, so this undoes the
            // escaping applied in AddComments before deserializing.
            response = response.Replace("&#039;", "'");
            return DeserializeObject<T>(response);
        }

        public async Task<T> AddComments<T>(string content, int cursaId)
        {
            // For example, "it's" is sent as "it&#039;s". A null content throws here, before any
            // request is made.
            var comentario = new CommentModel
            {
                Content = content.Replace("'", "&#039;"),
                RaceId = cursaId
            };

            var response =
                await PostAsync("Races/Comment/", JsonConvert.SerializeObject(comentario), null);
            return DeserializeObject<T>(response);
        }

        public async Task<T> GetValoration<T>(int id)
        {
            var response = await GetAsync("Races/Valoration/" + id);
            return DeserializeObject<T>(response);
        }

        public async Task<T> AddValoration<T>(int idCursa, double organization, double ambient, double price,
            double services, double tour, double difficulty)
        {
            var valoracio = new ValorationModel
            {
                idCursa = idCursa,
                Organization = organization,
                Ambient = ambient,
                Price = price,
                Services = services,
                Tour = tour,
                Difficulty = difficulty
            };

            // The POST reply is thrown away. The result comes from the literal "{}" and not from
            // the server, so it carries no server data.
            await PostAsync("Races/Valoration/", JsonConvert.SerializeObject(valoracio), null);
            return DeserializeObject<T>("{}");
        }
    }
}

/*
 * Sends authenticated REST requests to a base address and gives back the response text. GetAsync,
 * PostAsync and DeleteAsync each create their own HttpClient, attach a bearer header built from
 * Token through AddAccessToken, and append the relative url to BaseUrl. Only status 200 counts as
 * success: Get and Post then return the body, otherwise an empty string, which DeserializeObject
 * maps to default(T). Token has a protected setter, so a derived class sets it before calling; if
 * it is null the header is just "Bearer ".
 */
using System;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;

namespace JalnoTo.Services
{
    public class RestServiceBase
    {

        /// <summary>
        /// Read again on every access; the fallback ends with a slash, so relative urls are
        /// appended without a leading one.
        /// </summary>
        protected static string BaseUrl => Environment.GetEnvironmentVariable("JALNOTO_API_URL") ?? "http://203.0.113.10/runedia/api/";
        protected string Token { get; set; }

        public void AddAccessToken(HttpClient client)
        {
            // Clearing first removes every default header on the client, so only Authorization is
            // sent by default.
            client.DefaultRequestHeaders.Clear();
            client.DefaultRequestHeaders.Add("Authorization", $"Bearer {Token}");
        }
        #region HttpMethods

        public T DeserializeObject<T>(string data)
        {
            // An empty string is what GetAsync and PostAsync return for any non-200 response, so
            // callers get default(T), such as null for a class.
            if (string.IsNullOrEmpty(data))
                return default(T);
            return JsonConvert.DeserializeObject<T>(data);
        }

        public async Task<string> GetAsync(string url)
        {
            var data = "";
            using (HttpClient client = new HttpClient())
            {
                AddAccessToken(client);
                using (HttpResponseMessage response = await client.GetAsync($"{BaseUrl}{url}"))
                {
                    // A 201 or 204 also counts as failure here and yields "".
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {                        
                        data = await response.Content.ReadAsStringAsync();
                    }
                }
            }
            return data;
        }

        public async Task<string> PostAsync(string url, string obj, string type = null)
        {
            var data = "";
            using (HttpClient client = new HttpClient())
            {
                AddAccessToken(client);
                StringContent content;
                // A null type falls back to JSON.
                if(type != null)
                content = new StringContent(obj, Encoding.UTF8, type);
                else
                    content = new StringContent(obj, Encoding.UTF8, "application/json");
                using (HttpResponseMessage response = await client.PostAsync($"{BaseUrl}{url}", content))
                {
                    if(response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        data = await response.Content.ReadAsStringAsync();
                    }
                }
            }
            return data;
        }

        public async Task<bool> DeleteAsync(string url)
        {
            var deleted = false;
            using (HttpClient client = new HttpClient())
            {
                AddAccessToken(client);
                using (HttpResponseMessage response = await client.DeleteAsync($"{BaseUrl}{url}"))
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // The body is read and discarded; deleted stays false for anything but
                        // 200, including 204 No Content.
                        await response.Content.ReadAsStringAsync();
                        deleted = true;
                    }
                }
            }
            return deleted;
        }
        #endregion
    }
}

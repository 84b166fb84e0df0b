/*
 * Wraps a user-account REST API: token login, profile, results, agenda, friends, notifications,
 * private messages and password recovery. Some methods build a fresh HttpClient per call and post
 * to BaseUrl plus a path, adding the access token only where AddAccessToken is called. The others
 * hand a relative path to the inherited GetAsync, PostAsync or DeleteAsync helpers and turn the
 * reply into the caller's type with DeserializeObject. SetToken writes the inherited Token
 * property, the only state this class changes. Failures mostly surface as an empty string, false
 * or 0 rather than exceptions.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Dralelor.Core.Interfaces;

using Newtonsoft.Json;
using JalnoTo.Models;


[assembly: Xamarin.Forms.Dependency(typeof(JalnoTo.Services.UserService))]
namespace JalnoTo.Services
{
	/// <summary>
	/// Registered with the Xamarin.Forms dependency service by the assembly attribute above, so
	/// callers can resolve it through either IUserService or IAuthService.
	/// </summary>
	public class UserService : RestServiceBase, IUserService, IAuthService
	{

        public void SetToken(string token)
        {
            Token = token;
        }
        /// <summary>
        /// Passes empty provider and key, so the request carries no scope parameter.
        /// </summary>
        public async Task<string> Login(string user, string pass)
        {
            return await Login(user,pass,"","");
        }

        public async Task<string> Login(string user, string pass, string provider, string key)
        {
            var result = "";
            using (var client = new HttpClient())
            {
                // No access token is attached here, because this request is what obtains one.
                client.DefaultRequestHeaders.Clear();
                string values; 
                // The scope parameter is sent only when a provider or key is given, as the two
                // joined by a single space; like the user name and password, they are URL-encoded.
                if(!string.IsNullOrEmpty(provider) || !string.IsNullOrEmpty(key))
                   values = String.Format("grant_type=password&username={0}&password={1}&scope={2} {3}", WebUtility.UrlEncode(user), WebUtility.UrlEncode(pass),WebUtility.UrlEncode(provider),WebUtility.UrlEncode(key));
                else
                    values = String.Format("grant_type=password&username={0}&password={1}", WebUtility.UrlEncode(user), WebUtility.UrlEncode(pass));

                var content = new StringContent(values, Encoding.UTF8, "application/json");
                var reply = await client.PostAsync(BaseUrl + "token", content);
                // Only a 200 reply yields the raw response body. Any other status falls through to
                // the empty string below, which is how callers detect a failed login.
                if (reply.StatusCode == HttpStatusCode.OK)
                {
                    return await reply.Content.ReadAsStringAsync();
                }
            }
            return "";
        }

        public async Task<T> GetProfile<T>()
        {
            // The profile comes back as whatever type T the caller asks for. A reply that does not
            // match T is left to DeserializeObject.
            string data = await GetAsync(string.Format("user"));
            return DeserializeObject<T>(data);
        }

        public async Task<T> GetMyResults<T>(int page)
        {
            // The page number becomes a path segment, for example page 2 requests User/Results/2.
            string data = await GetAsync(string.Format("User/Results/{0}", page));
            return DeserializeObject<T>(data);
        }
        public async Task<T> GetScheduler<T>()
        {
            string data = await GetAsync(string.Format("user/agenda"));
            return DeserializeObject<T>(data);
        }
        public async Task<string> SaveProfile<T>(T profile)
        {
            var response = "";
            using (var client = new HttpClient())
            {
                // Unlike the inherited helpers, this client is built here, so the token must be
                // added explicitly.
                AddAccessToken(client);
                var content = new StringContent(JsonConvert.SerializeObject(profile), Encoding.UTF8, "application/json");

                var reply = await client.PostAsync(BaseUrl + "user", content);
                // Only a 200 reply's body is returned; any other status gives an empty string.
                if (reply.StatusCode == HttpStatusCode.OK)
                {
                    response = await reply.Content.ReadAsStringAsync();
                }
            }
            return response;
        }
        public async Task<string> AddRaceToScheduler(int id)
        {
            var response = "";
            using (var client = new HttpClient())
            {
                AddAccessToken(client);
                // The request has an empty body because the race id travels in the path, for
                // example id 15 posts to user/agenda/15.
                var content = new StringContent("", Encoding.UTF8, "application/json");

                var reply = await client.PostAsync(BaseUrl + "user/agenda/" + id, content);
                if (reply.StatusCode == HttpStatusCode.OK)
                {
                    response = await reply.Content.ReadAsStringAsync();
                }
            }
            return response;
        }
        public async Task<T> GetRecommendedRaces<T>()
        {
            string data = await GetAsync(string.Format("User/RecommendedRaces"));
            return DeserializeObject<T>(data);
        }
        public async Task<T> GetFriends<T>()
        {
            string data = await GetAsync(string.Format("user/friends"));
            return DeserializeObject<T>(data);
        }
        public async Task<int> Register<T>(T user)
        {
            var r = "";
            using (var client = new HttpClient())
            {
                // Registration sends no access token, since the user has none yet.
                var content = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
                var reply = await client.PostAsync(BaseUrl + "user/add", content);
                if (reply.StatusCode == HttpStatusCode.OK)
                {
                    r = await reply.Content.ReadAsStringAsync();
                }
            }
            // A non-OK reply leaves r empty and reports 0, not registered; a body that is not a
            // plain integer throws a FormatException.
            return string.IsNullOrEmpty(r) ? 0 : int.Parse(r);
        }
        public async Task<string> AddResult<T>(T result)
        {
            var response = "";
            using (var client = new HttpClient())
            {
                AddAccessToken(client);
                var content = new StringContent(JsonConvert.SerializeObject(result), Encoding.UTF8, "application/json");

                var reply = await client.PostAsync(BaseUrl + "User/Result", content);
                // Any 2xx status counts as success here, whereas the sibling methods accept only
                // 200.
                if (reply.IsSuccessStatusCode == true)
                {
                    response = await reply.Content.ReadAsStringAsync();
                }
            }
            return response;
        }
        public async Task<bool> RemoveFriend(int id)
        {
            // The result is DeleteAsync's own success flag, passed through unchanged.
            return await DeleteAsync(string.Format("User/Friends/{0}",id));
        }
        public async Task<bool> RemoveToScheduler(int id)
        {
            return await DeleteAsync(string.Format("User/Agenda/{0}", id));
        }
        public async Task<bool> RemoveResult(int id)
        {
            return await DeleteAsync(string.Format("User/Result/{0}", id));
        }
        public async Task<bool> ChangePassword(string password)
        {
            var response = false;
            using (var client = new HttpClient())
            {
                AddAccessToken(client);

                // The new password is sent as a raw text/plain body, not form-encoded or JSON. The
                // reply body is ignored and only a 200 status counts as success.
                var content = new StringContent(password, Encoding.UTF8, "text/plain");
                var reply = await client.PostAsync(BaseUrl + "User/Password", content);
                response = reply.StatusCode == HttpStatusCode.OK;
            }
            return response;
        }
        public async Task<bool> ExistsUser(string user)
        {
            var exists = false;
            using (var client = new HttpClient())
            {
                // This request is unauthenticated, and only a 200 reply means the name exists. Any
                // other status, including a server error, reads as not existing.
                var content = new StringContent(user, Encoding.UTF8, "text/plain");
                var reply = await client.PostAsync(BaseUrl + "user", content);
                exists = reply.StatusCode == HttpStatusCode.OK;
            }
            return exists; 
        }
        public async Task<bool> SendEmailForgetPassword(string email)
        {
            var sended = false;
            using (var client = new HttpClient())
            {
                // The address is URL-encoded so characters such as + or & survive the form
                // encoding. Success is judged only by a 200 status.
                var content = new StringContent("signup_email=" + WebUtility.UrlEncode(email) + "&tipus=1", Encoding.UTF8, "application/x-www-form-urlencoded");

                // The environment variable, when set, overrides the built-in recovery address.
                var reply = await client.PostAsync(Environment.GetEnvironmentVariable("JALNOTO_RECOVERY_URL") ?? "http://www.race-portal.example/funcs/f-auth-recovery.php", content);
                sended = reply.StatusCode == HttpStatusCode.OK;
            }
            return sended;
        }
        public async Task<string> AddFriend(int id)
        {
            // The friend id goes in the path with an empty body, and the reply is deserialized as
            // a string.
            return DeserializeObject<string>(await PostAsync(string.Format("User/Friends/{0}", id), "")); 
        }

        public async Task<string> AcceptFriend(int id)
        {
            return DeserializeObject<string>(await PostAsync(string.Format("User/Friends/Accept/{0}", id), "")); 
        }

        public async Task<string> CheckNewNotifications()
        {
            return DeserializeObject<string>(await GetAsync("User/Notifications/Friends/New"));
        }

        public async Task<T> GetFriendNotifications<T>()
        {
            return DeserializeObject<T>(await GetAsync("User/Notifications/Friends"));
        }

        public async Task<bool> ReadFriendNotification(int id)
        {
            // The reply is discarded, so the method returns true whenever the await completes
            // without throwing.
            await PostAsync("User/Notifications/Friends", id.ToString(),"application/x-www-form-urlencoded");
            return true;
        }

        public async Task<bool> ResetPassword(string email, string tmpPass, string newPass)
        {
            // The email, temporary password and new password are sent together as one serialized
            // Login object.
            var login = new Models.Login();
            login.Email = email;
            login.TempPass = tmpPass;
            login.Pass = newPass;

            var rsp = await PostAsync("User/ResetPassword", JsonConvert.SerializeObject(login) );
            // An empty reply means failure. Otherwise bool.TryParse decides: "true" gives true,
            // but a quoted JSON "\"true\"" fails to parse and leaves res false.
            if (rsp.Equals(""))
                return false;
            bool res;
            bool.TryParse(rsp, out res);
            return res;
        }

        public async Task<bool> ChangeTempPass(string email)
        {
            var login = new Models.Login();
            login.Email = email;

            var rsp = await PostAsync("User/ChangeTempPass", JsonConvert.SerializeObject(login));
            // Any non-empty reply counts as success; its content is never inspected.
            if (rsp.Equals(""))
                return false;
            return true;
        }

        public async Task<T> GetPrivateMessages<T>()
        {
            // The message list is fetched with a POST carrying an empty body, and the reply is
            // deserialized as T.
            return DeserializeObject<T>(await PostAsync(string.Format("User/PrivateMessages/"), ""));
        }

        public async Task<bool> NewPrivateMessage(int sender, int receiver, string message)
        {
            var newMessage = new Models.PrivateMessage();
            newMessage.Sender = sender;
            newMessage.Receiver = receiver;
            newMessage.Content = message;

            // Only an empty reply is treated as failure; the body's content is not checked.
            var rsp = await PostAsync("User/PrivateMessages/New/", JsonConvert.SerializeObject(newMessage));

            if (rsp.Equals(""))
                return false;

            return true;
        }

        public async Task<bool> DelPrivateMessage(int id)
        {
            // This mirrors DeleteAsync's flag: false when the delete did not succeed, true
            // otherwise.
            var rsp = await DeleteAsync(string.Format("User/PrivateMessages/{0}", id));

            if (!rsp)
                return false;

            return true;
        }

        public async Task<bool> ReadMessage(int idMessage)
        {
            // The message id goes in the path, for example 7 posts to
            // User/PrivateMessages/Readed/7.
            var rsp = await PostAsync(string.Format("User/PrivateMessages/Readed/{0}", idMessage), "");

            if (rsp.Equals(""))
                return false;

            return true;
        }

        public async Task<int> CheckMessages()
        {
            // The reply is deserialized straight to an int, the number reported by the check
            // endpoint.
            return DeserializeObject<int>(await GetAsync("User/PrivateMessages/Check"));
        }
        public async Task<bool> RatedApp()
        {
            // The call has no body and identifies the user through the inherited helper's request.
            // Any non-empty reply is taken as success.
            var rsp = await PostAsync("User/AppRated","");

            if (rsp.Equals(""))
                return false;

            return true;
        }
    }
}

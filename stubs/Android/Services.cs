// Stand-ins for Google Mobile Ads (Android.Gms.Ads), Xamarin.Auth and the Facebook C# SDK; no network.
// - AdView.LoadAd only records the request: the views are kept in AdView.Loaded.
// - The OAuth screen (the Intent of OAuth2Authenticator.GetUI, once started) signs in the account in the setting
//   JALNOTO_FACEBOOK_ACCOUNT ("id;name;email", or "id;name" with no e-mail) and issues it a token; without the
//   setting it is cancelled.
// - FacebookClient answers "me" for the tokens that screen issued (FacebookApiException for any other token)
//   and accepts posts, kept in FacebookClient.Posts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Gms.Ads
{
    public class AdSize : Java.Lang.Object
    {
        public static readonly AdSize Banner = new AdSize(320, 50);
        public AdSize(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
    }

    public class AdRequest : Java.Lang.Object
    {
        AdRequest() { }

        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdView : Views.View
    {
        public static readonly List<AdView> Loaded = new List<AdView>();

        public AdView(Context context) : base(context) { }
        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }

        public void LoadAd(AdRequest request)
        {
            lock (Loaded) Loaded.Add(this);
            Phone.Out.WriteLine($"[ad] {AdUnitId} {AdSize?.Width}x{AdSize?.Height}");
        }
    }
}

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = new Dictionary<string, string>(properties);
        }

        public string Username { get; }
        public Dictionary<string, string> Properties { get; }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) { Account = account; }
        public Account Account { get; }
        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
    }

    public class OAuth2Authenticator
    {
        readonly string _query;

        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl)
        {
            _query = $"{authorizeUrl}?client_id={clientId}&redirect_uri={Uri.EscapeDataString(redirectUrl.ToString())}" +
                     $"&scope={Uri.EscapeDataString(scope)}&response_type=token";
        }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
#pragma warning disable CS0067 // the stand-in's screen never fails
        public event EventHandler<AuthenticatorErrorEventArgs> Error;
#pragma warning restore CS0067

        public Intent GetUI(Context context) => new Intent(null, Android.Net.Uri.Parse(_query))
        {
            Opened = () => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(Facebook.FacebookClient.SignIn()))
        };
    }
}

namespace Facebook
{
    public class FacebookApiException : Exception
    {
        public FacebookApiException(string message) : base(message) { }
    }

    public class FacebookClient
    {
        static readonly Dictionary<string, Dictionary<string, object>> Accounts = new Dictionary<string, Dictionary<string, object>>();
        public static readonly List<(string Path, IDictionary<string, object> Parameters)> Posts = new List<(string, IDictionary<string, object>)>();
        readonly string _accessToken;

        public FacebookClient(string accessToken) { _accessToken = accessToken; }

        internal static Xamarin.Auth.Account SignIn()
        {
            var setting = Environment.GetEnvironmentVariable("JALNOTO_FACEBOOK_ACCOUNT");
            if (string.IsNullOrWhiteSpace(setting)) return null;
            var fields = setting.Split(';');
            var token = Guid.NewGuid().ToString("N");
            var me = new Dictionary<string, object> { ["id"] = fields[0], ["name"] = fields[1] };
            if (fields.Length > 2) me["email"] = fields[2];
            lock (Accounts) Accounts[token] = me;
            return new Xamarin.Auth.Account(fields[1], new Dictionary<string, string> { ["access_token"] = token });
        }

        /// <summary>
        /// Only the path "me" is served, from the stored account; any other path faults the task
        /// with FacebookApiException, whereas the Facebook SDK would send the request to the Graph
        /// API.
        /// </summary>
        public Task<object> GetTaskAsync(string path) => Task.Run<object>(() =>
            path == "me" ? new Dictionary<string, object>(Me()) : throw new FacebookApiException($"Unknown path: {path}"));

        public Task<object> PostTaskAsync(string path, object parameters) => Task.Run<object>(() =>
        {
            var me = Me();
            lock (Posts)
            {
                // The parameters are recorded from their public properties, which suits an
                // anonymous object. A dictionary passed here would be stored as its own members
                // rather than its entries, unlike the Facebook SDK, which takes either.
                Posts.Add((path, parameters.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(parameters))));
                return new Dictionary<string, object> { ["id"] = $"{me["id"]}_{Posts.Count}" };
            }
        });

        Dictionary<string, object> Me()
        {
            lock (Accounts)
                return _accessToken != null && Accounts.TryGetValue(_accessToken, out var me) ? me
                    : throw new FacebookApiException("(OAuthException - #190) Invalid OAuth access token.");
        }
    }
}

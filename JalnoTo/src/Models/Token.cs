using Newtonsoft.Json;

namespace JalnoTo.Models
{
    /// <summary>
    /// The server's answer to a login.
    /// </summary>
    public class Token
    {
        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }
    }
}

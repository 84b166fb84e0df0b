/*
 * Stores user session data in a SQLite table named Users and also serves as a JSON target, where
 * AccessToken is read from the access_token key.
 */
using Newtonsoft.Json;
using SQLite;

namespace JalnoTo.Models
{
    [Table("Users")]
    public class UserDataModel
    {
        /// <summary>
        /// SQLite assigns id on insert because of AutoIncrement.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int id { get; set; }

        public string Token { get; set; }

        public string FacebookToken { get; set; }

        public string Email { get; set; }

        public bool RecoveringPassword { get; set; }

        public string Name { get; set; }

        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }
    }
}

using SQLite;

namespace JalnoTo.Models
{
    /// <summary>
    /// The user's profile as the server keeps it; the last one read is cached locally.
    /// Picture is the extension of the user's picture, or empty when there is none.
    /// </summary>
    public class ProfileModel
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string DisplayName { get; set; }

        public string Name { get; set; }

        public string SecondName { get; set; }

        public string Email { get; set; }

        public string Club { get; set; }

        public string Picture { get; set; }

        public string Gender { get; set; }

        public string Nif { get; set; }

        public string Country { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string Region { get; set; }

        public string Cp { get; set; }

        public string Xip { get; set; }

        public ProfilePrivacy Privacy { get; set; }
    }
}

using SQLite;

namespace JalnoTo.Models
{
    /// <summary>
    /// A region of a country.
    /// </summary>
    public class CcaaModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Name { get; set; }

        public int IdCountry { get; set; }
    }
}

/*
 * Stored country row; seeded in Data.Countries order, so ID is its 1-based position.
 */
using SQLite;

namespace JalnoTo.Models
{
    public class CountryModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Name { get; set; }
    }
}

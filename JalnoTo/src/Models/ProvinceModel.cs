using SQLite;

namespace JalnoTo.Models
{
    /// <summary>
    /// A province of a region (IdCcaa).
    /// </summary>
    public class ProvinceModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Name { get; set; }

        public int IdCcaa { get; set; }

        public string Area { get; set; }
    }
}

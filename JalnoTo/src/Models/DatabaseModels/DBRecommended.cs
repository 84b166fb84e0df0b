using SQLite;

namespace JalnoTo.Models.DatabaseModels
{
    /// <summary>
    /// A cached row of the recommended races; IdDB is its place in the list.
    /// </summary>
    public class DBRecommended : RaceModel
    {
        [PrimaryKey]
        public int IdDB { get; set; }
    }
}

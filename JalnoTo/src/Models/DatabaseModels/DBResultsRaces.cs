using SQLite;

namespace JalnoTo.Models.DatabaseModels
{
    /// <summary>
    /// A cached row of the races with results; IdDB is its place in the list.
    /// </summary>
    public class DBResultsRaces : RaceModel
    {
        [PrimaryKey]
        public int IdDB { get; set; }
    }
}

using SQLite;

namespace JalnoTo.Models.DatabaseModels
{
    /// <summary>
    /// A cached row of the user's agenda; IdDB is its place in the list.
    /// </summary>
    public class DBScheduler : RaceModel
    {
        [PrimaryKey]
        public int IdDB { get; set; }
    }
}

using SQLite;

namespace JalnoTo.Models.DatabaseModels
{
    /// <summary>
    /// A cached row of the user's results; IdDB is its place in the list.
    /// </summary>
    public class DBMyResults : ResultModel
    {
        [PrimaryKey]
        public int IdDB { get; set; }
    }
}

using SQLite;

namespace JalnoTo.Models.DatabaseModels
{
    /// <summary>
    /// A cached row of the user's friends; IdDB is its place in the list.
    /// </summary>
    public class DBMyFriends : RunnerModel
    {
        [PrimaryKey]
        public int IdDB { get; set; }
    }
}

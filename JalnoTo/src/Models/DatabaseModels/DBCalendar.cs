using SQLite;

namespace JalnoTo.Models.DatabaseModels
{
    /// <summary>
    /// A cached row of the calendar's first page; IdDB is its place in the list.
    /// </summary>
    public class DBCalendar : RaceModel
    {
        [PrimaryKey]
        public int IdDB { get; set; }
    }
}

using SQLite;

namespace JalnoTo.Models
{
    /// <summary>
    /// The user's answer when asked to rate the app; one row at most is kept.
    /// </summary>
    public class RateModel
    {
        [PrimaryKey]
        public int Id { get; set; }

        public RateAppMessage Answer { get; set; }
    }
}

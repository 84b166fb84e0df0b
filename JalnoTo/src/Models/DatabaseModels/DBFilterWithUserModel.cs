using SQLite;

namespace JalnoTo.Models.DatabaseModels
{
    /// <summary>
    /// The calendar filter saved for one user name.
    /// </summary>
    public class DBFilterWithUserModel : FilterModel
    {
        [PrimaryKey]
        public int UserId { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Copies the filter's fields into this row.
        /// </summary>
        [Ignore]
        public FilterModel filterModel
        {
            set
            {
                Country = value.Country;
                Region = value.Region;
                Province = value.Province;
                Type = value.Type;
                Name = value.Name;
                Year = value.Year;
                Month = value.Month;
                MinDistance = value.MinDistance;
                MaxDistance = value.MaxDistance;
            }
        }
    }
}

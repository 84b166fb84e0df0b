using Dralelor.Core.Interfaces.Models;

namespace JalnoTo.Models
{
    /// <summary>
    /// A race search. Month is the month's number as text; distances are in metres, 0 for none.
    /// </summary>
    public class FilterModel : IFilter
    {
        public string Country { get; set; }

        public string Region { get; set; }

        public string Province { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }

        public string Year { get; set; }

        public string Month { get; set; }

        public int MinDistance { get; set; }

        public int MaxDistance { get; set; }
    }
}

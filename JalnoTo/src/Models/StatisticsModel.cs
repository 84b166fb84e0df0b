using System.Collections.Generic;
using JalnoTo.Helpers;

namespace JalnoTo.Models
{
    /// <summary>
    /// Statistics of one race's times: best, last, mean and median, and how many runners finished
    /// in each band of times (each band's Color is given by the client).
    /// </summary>
    public class StatisticsModel
    {
        public int Runners { get; set; }

        public string BestTime { get; set; }

        public string LastTime { get; set; }

        public string MeanTime { get; set; }

        public string MedianTime { get; set; }

        public List<ChartValue> Details { get; set; } = new List<ChartValue>();
    }
}

namespace JalnoTo.Models
{
    /// <summary>
    /// One runner's time in one race. Date and Place are texts ready to show.
    /// </summary>
    public class ResultModel
    {
        public int ClasificationId { get; set; }

        public int ImportId { get; set; }

        public string Race { get; set; }

        public int RaceId { get; set; }

        public string Date { get; set; }

        public int Distance { get; set; }

        public string Runner { get; set; }

        public string Place { get; set; }

        public string Time { get; set; }

        public int Year { get; set; }
    }
}

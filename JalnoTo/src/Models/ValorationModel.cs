namespace JalnoTo.Models
{
    /// <summary>
    /// A race's rating: each criterion from 1 to 5; AvgValorations is the mean over the
    /// Persons who rated it.
    /// </summary>
    public class ValorationModel
    {
        public int idCursa { get; set; }

        public double Organization { get; set; }

        public double Ambient { get; set; }

        public double Price { get; set; }

        public double Services { get; set; }

        public double Tour { get; set; }

        public double Difficulty { get; set; }

        public int Persons { get; set; }

        public double AvgValorations { get; set; }
    }
}

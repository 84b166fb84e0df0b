using Xamarin.Forms;

namespace JalnoTo.Helpers
{
    /// <summary>
    /// One band of a statistics chart: the From-To range, how many runners fall in it, their
    /// percent (Value) and the band's colour.
    /// </summary>
    public class ChartValue
    {
        public string From { get; set; }
        public string To { get; set; }
        public int Number { get; set; }
        public double Value { get; set; }
        public Color Color { get; set; }
    }
}

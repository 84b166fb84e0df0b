namespace JalnoTo.Services.Geolocation
{
    /// <summary>
    /// A point on the map, in degrees.
    /// </summary>
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}

namespace JalnoTo.Helpers
{
    /// <summary>
    /// Region (comunidad autónoma) seed row; IdCountry is the stored ID of its country.
    /// </summary>
    public class Ccaa
    {
        public string Name { get; set; }
        public int IdCountry { get; set; }

        public Ccaa(string name, int idCountry)
        {
            Name = name;
            IdCountry = idCountry;
        }
    }
}

using System.Collections.Generic;

namespace JalnoTo.Helpers
{
    /// <summary>
    /// Seed lists for the local reference tables and the fixed picker texts. Callers write "All"
    /// over slot 0 of each list (and of each country's regions), so every list starts with an "All"
    /// placeholder. A region's IdCountry is its country's 1-based position in Countries, the ID the
    /// table gives it when seeded in this order.
    /// </summary>
    public static class Data
    {
        public static readonly Country[] Countries = { new Country("All"), new Country("Spain"), new Country("Andorra"), new Country("France") };

        public static readonly Ccaa[] Ccaas =
        {
            new Ccaa("All", 2), new Ccaa("Catalonia", 2), new Ccaa("Andalusia", 2), new Ccaa("Community of Madrid", 2),
            new Ccaa("Valencian Community", 2), new Ccaa("Basque Country", 2),
            new Ccaa("All", 3), new Ccaa("Andorra", 3),
            new Ccaa("All", 4), new Ccaa("Occitania", 4), new Ccaa("Nouvelle-Aquitaine", 4)
        };

        /// <summary>
        /// Area is the postcode prefix of the province (the département number in France).
        /// </summary>
        public static readonly Province[] Provinces =
        {
            new Province("All", "All", ""),
            new Province("Barcelona", "Catalonia", "08"), new Province("Girona", "Catalonia", "17"),
            new Province("Lleida", "Catalonia", "25"), new Province("Tarragona", "Catalonia", "43"),
            new Province("Seville", "Andalusia", "41"), new Province("Malaga", "Andalusia", "29"),
            new Province("Madrid", "Community of Madrid", "28"),
            new Province("Valencia", "Valencian Community", "46"), new Province("Alicante", "Valencian Community", "03"),
            new Province("Biscay", "Basque Country", "48"), new Province("Gipuzkoa", "Basque Country", "20"),
            new Province("Andorra la Vella", "Andorra", "AD500"),
            new Province("Haute-Garonne", "Occitania", "31"), new Province("Pyrenees-Orientales", "Occitania", "66"),
            new Province("Gironde", "Nouvelle-Aquitaine", "33")
        };

        /// <summary>
        /// Race-type code (the icon is icon_tipus_{code}.png) to display text. The empty code is
        /// the "All" slot: an empty Filter.Type is not sent, so choosing it filters nothing.
        /// </summary>
        public static readonly Dictionary<string, string> Type = new Dictionary<string, string>
        {
            { "", "All" }, { "road", "Road" }, { "trail", "Trail" }, { "cross", "Cross country" },
            { "mountain", "Mountain" }, { "track", "Track" }
        };

        /// <summary>
        /// Index 0 means no month; 1 to 12 are January to December.
        /// </summary>
        public static readonly string[] month =
        {
            "All", "January", "February", "March", "April", "May", "June", "July", "August", "September",
            "October", "November", "December"
        };
    }
}

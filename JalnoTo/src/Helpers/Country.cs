/*
 * Country seed row; its 1-based position in Data.Countries becomes its stored ID.
 */
namespace JalnoTo.Helpers
{
    public class Country
    {
        public string Name { get; set; }

        public Country(string name)
        {
            Name = name;
        }
    }
}

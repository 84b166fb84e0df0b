namespace Dralelor.Core.Interfaces.Models
{
    /// <summary>
    /// A race search: empty texts and distances of 0 are left out of the query.
    /// </summary>
    public interface IFilter
    {
        string Country { get; }
        string Region { get; }
        string Province { get; }
        string Type { get; }
        string Name { get; }
        string Year { get; }
        string Month { get; }
        int MinDistance { get; }
        int MaxDistance { get; }
    }
}

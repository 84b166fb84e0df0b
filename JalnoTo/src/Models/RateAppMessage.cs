/*
 * Three RateAppMessage states, numbered zero to two in declared order.
 */
namespace JalnoTo.Models
{
    public enum RateAppMessage
    {
        Rated,
        Never,
        Later
    }
}

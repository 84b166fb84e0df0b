/*
 * Menu sections, numbered from zero in declared order.
 */
namespace JalnoTo.Models
{
    public enum MenuType
    {
        News,
        Calendar,
        Results,
        Runners,
        Scheduler,
        Profile,
        Races
    }
}

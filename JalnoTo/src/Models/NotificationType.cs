/*
 * Two notification kinds with fixed values zero and one.
 */
namespace JalnoTo.Models
{
    public enum NotificationType
    {
        Friend = 0,
        Races = 1
    }
}

/*
 * Profile visibility levels, numbered from one: Public 1, OnlyFriends 2, Private 3.
 */
namespace JalnoTo.Models
{

    public enum ProfilePrivacy
    {
        Public = 1,
        OnlyFriends,
        Private
    }
}

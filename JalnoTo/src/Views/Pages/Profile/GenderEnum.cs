/*
 * Two GenderEnum values, Home and Dona, numbered zero and one.
 */
namespace JalnoTo.Views.Pages.Profile
{
    public enum GenderEnum
    {
        Home,
        Dona
    }
}

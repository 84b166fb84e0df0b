/*
 * Two profile page kinds, Details and Results, numbered zero and one.
 */
namespace JalnoTo.Views.Pages.Profile
{
    public enum ProfilePageTypes
    {
        Details,
        Results
    }
}

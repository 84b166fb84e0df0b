/*
 * Two choices, Runners and Friends, numbered zero and one.
 */
namespace JalnoTo.Views.Pages.Runners
{
    public enum Selected
    {
        Runners,
        Friends
    }
}

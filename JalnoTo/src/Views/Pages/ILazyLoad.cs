/*
 * Contract for anything that can be told to load its data with one call.
 */
namespace JalnoTo.Views.Pages
{
    public interface ILazyLoad
    {
        void LoadData();
    }
}

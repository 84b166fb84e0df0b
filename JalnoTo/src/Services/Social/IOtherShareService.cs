/*
 * Contract for sharing a title, details and URL, and for rating the app.
 */
namespace JalnoTo.Services.Social
{
    public interface IOtherShareService
    {
        void OtherShare(string title, string details, string url);
        void RateApp();
    }
}

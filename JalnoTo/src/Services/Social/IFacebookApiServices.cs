/*
 * Contract for posting data with a redirect URL, logging in, and fetching user info.
 */
namespace JalnoTo.Services.Social
{
    public interface IFacebookApiServices
    {
        void PostOnFacebook(string RedirectUrl, string data);
        void LoginFacebook();
        void GetUserInfo();
    }
}

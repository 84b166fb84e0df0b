namespace Dralelor.Core.Interfaces
{
    /// <summary>
    /// A service that sends the user's access token with its requests.
    /// </summary>
    public interface IAuthService
    {
        void SetToken(string token);
    }
}

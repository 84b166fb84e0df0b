/*
 * Account, profile, agenda, friends, notifications and private messages of the logged-in user.
 * Yes-or-no actions return bool, some actions return a string, Register returns an int, and reads
 * return the caller's type T.
 */
using System.Threading.Tasks;

namespace Dralelor.Core.Interfaces
{
    public interface IUserService : IAuthService
    {
        Task<string> Login(string user, string pass);
        /// <summary>
        /// This overload also passes a provider and key beside the user and password.
        /// </summary>
        Task<string> Login(string user, string pass, string provider, string key);
        Task<T> GetProfile<T>();
        Task<T> GetMyResults<T>(int page);
        Task<T> GetScheduler<T>();
        Task<string> SaveProfile<T>(T profile);
        Task<string> AddRaceToScheduler(int id);
        Task<T> GetRecommendedRaces<T>();
        Task<T> GetFriends<T>();
        /// <summary>
        /// Sends any user object of type T and returns an int.
        /// </summary>
        Task<int> Register<T>(T user);
        Task<string> AddResult<T>(T result);
        Task<bool> RemoveFriend(int id);
        Task<bool> RemoveToScheduler(int id);
        Task<bool> RemoveResult(int id);
        Task<bool> ChangePassword(string password);
        Task<bool> ExistsUser(string user);
        Task<bool> SendEmailForgetPassword(string email);
        Task<string> AddFriend(int id);
        Task<string> AcceptFriend(int id);
        Task<string> CheckNewNotifications();
        Task<T> GetFriendNotifications<T>();
        Task<bool> ReadFriendNotification(int id);
        Task<bool> ResetPassword(string email, string tmpPass, string newPass);
        Task<bool> ChangeTempPass(string email);
        Task<T> GetPrivateMessages<T>();
        Task<bool> NewPrivateMessage(int sender, int receiver, string message);
        Task<bool> DelPrivateMessage(int id);
        Task<bool> ReadMessage(int idMessage);
        /// <summary>
        /// Returns a count, unlike CheckNewNotifications, which returns a string.
        /// </summary>
        Task<int> CheckMessages();
        Task<bool> RatedApp();
    }
}

/*
 * Signs a user in, either with a name and password or through a Facebook account, and keeps the
 * resulting access token. Each login asks the user service for a serialized token, parses it into
 * a Token, and stores the token and user name through an App instance. The reported result is read
 * from the shared UserModel instance's IsLogin flag. It therefore reflects whatever that flag
 * holds after the call, while any exception makes the method return false.
 */
using Xamarin.Forms;
using Newtonsoft.Json;
using JalnoTo.Models;
using JalnoTo.Services;
using JalnoTo.Services.Social;
using System;
using System.Threading.Tasks;
using Dralelor.Core.Interfaces;

namespace JalnoTo.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private readonly IUserService _userService;
        private App _app;
     

        public LoginViewModel()
        {
            _userService = DependencyService.Get<IUserService>();
            _app = new App();
        }

        public async Task<bool> ExecuteLogin(string user, string pass)
        {

            try
            {
                IsBusy = true;

                var SerializedToken = await _userService.Login(user, pass);

                // A blank reply saves nothing, yet the method still returns the IsLogin flag as it
                // stands.
                if (!string.IsNullOrWhiteSpace(SerializedToken))
                {
                    var Token = JsonConvert.DeserializeObject<Token>(SerializedToken);
                    _app.SaveToken(Token.AccessToken);
                    _app.SaveUserName(user);
                }
            }
            catch (Exception)
            {
                IsBusy = false;
                return false;
            }
            finally
            {
                IsBusy = false;
            }


            return UserModel.Instance.IsLogin;
        }

      
        internal void LoginWithFacebook()
        {
            // The Facebook service is resolved anew on each call rather than held in a field.
            var facebookApiService = DependencyService.Get<IFacebookApiServices>();
            facebookApiService.LoginFacebook();
        }

        internal void LoadGuestSession()
        {
        }

        internal void GetFacebookInfoUser()
        {
            var facebookApiService = DependencyService.Get<IFacebookApiServices>();
            facebookApiService.GetUserInfo();
        }

        public async Task<bool> ExecuteLoginFacebook()
        {
            EsconderError();

            try
            {
                IsBusy = true;

                // The e-mail and Facebook ID are read from UserModel and sent with an empty
                // password and a "facebook" tag, so they must be set before this call.
                var SerializedToken = await _userService.Login(UserModel.Instance.Email, "", "facebook",UserModel.Instance.FacebookID);

                if (!string.IsNullOrEmpty(SerializedToken))
                {
                    var Token = JsonConvert.DeserializeObject<Token>(SerializedToken);
                    _app.SaveToken(Token.AccessToken);
                    _app.SaveUserName(UserModel.Instance.Email);
                    _app.SaveProfile();
                }
                else
                {
                    // An empty token clears the user data and forces IsLogin to false, so the
                    // method returns false.
                    UserModel.Instance.User = new UserDataModel();
                    IsBusy = false;
                    UserModel.Instance.IsLogin = false;
                }
            }
            catch (Exception)
            {
                // On an exception the user data is cleared but IsLogin is left as it was, and
                // false is returned directly.
                UserModel.Instance.User = new UserDataModel();
                IsBusy = false;
                return false;
            }
            finally
            {
                IsBusy = false;
            }
            return UserModel.Instance.IsLogin;
        }


    }
}

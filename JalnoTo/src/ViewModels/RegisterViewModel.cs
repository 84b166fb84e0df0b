/*
 * Backs the sign-up screen. It holds the name, address and password bound from the form, tracks
 * whether the terms were accepted, and registers the user through the shared user service. When
 * registration reports 1, it logs in with the same address and password and saves the returned
 * access token and the address as user name through App. The accept and decline commands only flip
 * AcceptConditions, whose setter also swaps the checkbox image in AcceptSource.
 */
namespace JalnoTo.ViewModels
{
    using Newtonsoft.Json;
    using JalnoTo.Models;
    using JalnoTo.Services;
    using System;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Dralelor.Core.Interfaces;
    using Xamarin.Forms;

    public class RegisterViewModel : BaseViewModel
    {
        private readonly Page _currentPage;

        private readonly IUserService _restService;

        private App _app;

        private string _userMail;

        private string _userName;

        private string _pass;

        private Command _onAcceptConditions;

        private Command _onDeclineConditions;

        private bool _acceptConditions;

        private string _acceptSource;

        

        private string _urlConditionsPage = "http://www.conditions.example/legal/";


        /// <summary>
        /// Setting AcceptConditions to false here, rather than leaving the field at its default,
        /// also fills AcceptSource with the unchecked image.
        /// </summary>
        public RegisterViewModel()
        {
            this._restService = DependencyService.Get<IUserService>(DependencyFetchTarget.GlobalInstance);
            this.AcceptConditions = false;
            this._app = new App();
        }

        public string UserMail
        {
            get
            {
                return this._userMail;
            }

            set
            {
                this._userMail = value;
                this.OnPropertyChanged("UserMail");
            }
        }

        public string UrlConditionsPage
        {
            get
            {
                return this._urlConditionsPage;
            }

            set
            {
                this._urlConditionsPage = value;
                this.OnPropertyChanged("UrlConditionsPage");
            }
        }

        public string UserName
        {
            get
            {
                return this._userName;
            }

            set
            {
                this._userName = value;
                this.OnPropertyChanged("UserName");
            }
        }

        public string Pass
        {
            get
            {
                return this._pass;
            }

            set
            {
                this._pass = value;
                this.OnPropertyChanged("Pass");
            }
        }



        /// <summary>
        /// Created on first read and cached, so the view binds the same Command instance each time;
        /// OnDeclineConditions works the same way.
        /// </summary>
        public Command OnAcceptConditions
        {
            get
            {
                return this._onAcceptConditions ?? (this._onAcceptConditions = new Command(
                                () =>
                                {
                                    this.AcceptConditions = true;
                                    return;
                                }));
            }
        }

        public Command OnDeclineConditions
        {
            get
            {
                return this._onDeclineConditions ?? (this._onDeclineConditions = new Command(
                                () =>
                                {
                                    this.AcceptConditions = false;
                                    return;
                                }));
            }
        }

        public bool AcceptConditions
        {
            get { return this._acceptConditions; }
            set
            {
                this._acceptConditions = value;
                if (value)
                {
                    // Device.OnPlatform takes the iOS, Android and Windows Phone values in that
                    // order. Only the Windows Phone path adds the Resources folder.
                    this.AcceptSource = Device.OnPlatform("check_on.png", "check_on.png", "Resources/check_on.png");
                }
                else
                {
                    this.AcceptSource = Device.OnPlatform("check_off.png", "check_off.png", "Resources/check_off.png");
                }

                this.OnPropertyChanged("AcceptConditions");
            }

        }

        public string AcceptSource
        {
            get { return this._acceptSource; }
            set
            {
                this._acceptSource = value;
                this.OnPropertyChanged("AcceptSource");
            }
        }


        /// <summary>
        /// Returns the service's code, or 0 when a call is already running or Register throws. Only
        /// 1 leads to the automatic login.
        /// </summary>
        public async Task<int> RegisterUser()
        {
            int resultat = 0;
            if (this.IsBusy)
            {
                return resultat;
            }

            this.IsBusy = true;

            try
            {
                resultat = await this._restService.Register(new Login
                {
                    Name = this.UserName,
                    Email = this.UserMail,
                    Pass = this.Pass
                });
            }
            catch (Exception)
            {
            }
            finally
            {
                this.IsBusy = false;
            }
            // This login runs after IsBusy is cleared and outside the try, so an exception from
            // Login or from the JSON parsing reaches the caller. An empty or blank response saves
            // nothing.
            if (resultat == 1)
            {
                var result = await this._restService.Login(this.UserMail, this.Pass);
                if (!string.IsNullOrWhiteSpace(result))
                {
                    Token token = JsonConvert.DeserializeObject<Models.Token>(result);
                    this._app.SaveToken(token.AccessToken);
                    this._app.SaveUserName(this.UserMail);
                }
            }

            return resultat;
        }

        /// <summary>
        /// Accepts a local part of letters, digits, underscores, dots or hyphens, then an @, then
        /// one domain label of word characters or hyphens, then one or more dot-led suffixes of at
        /// least two word characters each. A domain 'mail' with the suffix '.co.uk' passes; a
        /// one-letter suffix such as '.c' fails. A null argument makes Regex.Match throw.
        /// </summary>
        public bool IsValidEmailId(string InputEmail)
        {
            Regex regex = new Regex("^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,})+)$");
            Match match = regex.Match(InputEmail);
            if (match.Success)
                return true;
            else
                return false;
        }

    }
}

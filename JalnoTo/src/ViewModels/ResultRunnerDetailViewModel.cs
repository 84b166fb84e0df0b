/*
 * Backs a screen for one race result: it sends the result to the user service and builds a share
 * text and race link for general sharing or a Facebook post. The service comes from
 * DependencyService and gets the current user's access token at construction. Facebook posting
 * waits for one "messagePublished" message; on insufficient permissions it stores the link and
 * text, starts a Facebook login and retries in SecondTryPost when UserModel raises
 * FacebookChanged. IsBusy is shared by all these flows.
 */
using System;
using System.Threading.Tasks;
using Dralelor.Core.Interfaces;
using JalnoTo.Helpers;
using JalnoTo.Models;
using JalnoTo.Properties;
using JalnoTo.Services.Social;
using Xamarin.Forms;

namespace JalnoTo.ViewModels
{
    public class ResultRunnerDetailViewModel : BaseViewModel
    {
        private readonly IUserService _restService;
        public bool _userIsLogin;

        /// <summary>
        /// Hold the link and text of a post refused for permissions, so SecondTryPost can resend
        /// them after login.
        /// </summary>
        private string shareUrlFacebook;
        private string shareBodyFacebook;

        public ResultModel Result { get; set; }

        /// <summary>
        /// The getter reads UserModel.Instance.IsLogin; the setter stores the backing field and
        /// raises the change notification.
        /// </summary>
        public bool UserIsLogin
        {
            get { return UserModel.Instance.IsLogin; }
            set
            {
                _userIsLogin = value;
                OnPropertyChanged("UserIsLogin");
            }
        }

        public void SetToken()
        {
            _restService.SetToken(UserModel.Instance.User.AccessToken);
        }

        public ResultRunnerDetailViewModel()
        {
            _restService = DependencyService.Get<IUserService>();
            // Needs UserModel.Instance.User to be set, since its access token is read here.
            _restService.SetToken(UserModel.Instance.User.AccessToken);

            UserIsLogin = UserModel.Instance.IsLogin;
        }

        public async Task<bool> AssignResult()
        {
            var added = false;
            EsconderError();

            // Returns false while another operation holds IsBusy, so results are not submitted
            // twice at once.
            if (IsBusy) return false;

            try
            {
                IsBusy = true;

                await
                    _restService.AddResult<ResultModel>
                    (Result);

                added = true;
            }
            catch (Exception)
            {
                // Any failure of the call is caught and shown as a message, so callers only see
                // the false return.
                MostrarError(Resources.NoAddResult);
                added = false;
            }

            // Reached on both paths, because the catch swallows the exception.
            IsBusy = false;
            return added;
        }

        /// <summary>
        /// Each part is added only when non-empty; with race "X", date "D" and empty place and
        /// time, the text is SeeMyResult + "X" + Space + On + Space + "D" + " " +
        /// SocialSharedThrough.
        /// </summary>
        public string GenerateBodyResult(string raceName, string place, string date, string time)
        {
            var bodyResult = Resources.SeeMyResult;

            if (!string.IsNullOrEmpty(raceName))
            {
                bodyResult += raceName;
            }
            if (!string.IsNullOrEmpty(place))
            {
                bodyResult += Resources.Space + Resources.At + Resources.Space + place;
            }
            if (!string.IsNullOrEmpty(date))
            {
                bodyResult += Resources.Space + Resources.On + Resources.Space + date;
            }

            if (!string.IsNullOrEmpty(time))
            {
                bodyResult += Resources.Space + Resources.withTime + Resources.Space + time;
            }

            bodyResult = bodyResult + " " + Resources.SocialSharedThrough;

            return bodyResult;
        }

        public void Share()
        {
            // The link is the race address plus the result's RaceId, prefixed with the protocol
            // text below.
            var url = Resources.CursaUrl + Result.RaceId;
            var shareBody = GenerateBodyResult(Result.Race, Result.Place, Result.Date, Result.Time);

            var shareService = DependencyService.Get<IOtherShareService>();
            var fullUrl = Resources.http + url;
            shareService.OtherShare(Resources.Share + " " +Resources.Results, shareBody, fullUrl);
        }

        /// <summary>
        /// Posts the result with the same link and text as Share.
        /// </summary>
        public void PostOnFacebook()
        {
            PostOnFacebook(Resources.http + Resources.CursaUrl + Result.RaceId, GenerateBodyResult(Result.Race, Result.Place, Result.Date, Result.Time));
        }

        public void PostOnFacebook(string url, string body)
        {
            var facebook = DependencyService.Get<IFacebookApiServices>();
            IsBusy = true;

            // The handler removes its own subscription first, so only one reply is handled per
            // post.
            MessagingCenter.Subscribe<IFacebookApiServices, SocialEnums.FacebookMessageStatus>(this, "messagePublished", (sender, args) =>
            {
                MessagingCenter.Unsubscribe<IFacebookApiServices, SocialEnums.FacebookMessageStatus>(this, "messagePublished");

                switch (args)
                {
                    case SocialEnums.FacebookMessageStatus.InsufficientPermissions:
                        // Stored before the login starts so the retry can post the same content.
                        shareBodyFacebook = body;
                        shareUrlFacebook = url;
                        UserModel.Instance.FacebookChanged += SecondTryPost;
                        // The login runs on the main thread; SecondTryPost fires when UserModel
                        // reports a Facebook change.
                        Device.BeginInvokeOnMainThread(() => facebook.LoginFacebook());
                        break;
                    case SocialEnums.FacebookMessageStatus.PostCompleted:
                        IsBusy = false;
                        break;
                    default:
                        IsBusy = false;
                        break;
                }
            });

            // Posted only after subscribing, so a reply sent during this call is still caught.
            facebook.PostOnFacebook(url, body);
        }

        void SecondTryPost(object s, EventArgs a)
        {
            // Detached at once so one login change triggers a single retry.
            UserModel.Instance.FacebookChanged -= SecondTryPost;
            var facebook = DependencyService.Get<IFacebookApiServices>();

            MessagingCenter.Subscribe<IFacebookApiServices, SocialEnums.FacebookMessageStatus>(this,
            "messagePublished", (sender, args) =>
            {
                // Every outcome of the retry just clears IsBusy; no further login is attempted.
                MessagingCenter.Unsubscribe<IFacebookApiServices, SocialEnums.FacebookMessageStatus>(this, "messagePublished");

                switch (args)
                {
                    case SocialEnums.FacebookMessageStatus.InsufficientPermissions:
                        IsBusy = false;
                        break;
                    case SocialEnums.FacebookMessageStatus.PostCompleted:
                        IsBusy = false;
                        break;
                    default:
                        IsBusy = false;
                        break;
                }
            });

            facebook.PostOnFacebook(shareUrlFacebook, shareBodyFacebook);
            // IsBusy is cleared right after the retry is issued, without waiting for its reply.
            IsBusy = false;
        }
    }
}

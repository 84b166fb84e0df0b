/*
 * Backs the menu header that shows the signed-in user's profile, unread counts and Facebook link
 * state. The constructor reads the cached profile from the local database when logged in, or else
 * an empty ProfileModel. LoadDataProfile refreshes the profile from the REST user service,
 * broadcasts the notification count through MessagingCenter and writes the profile back to the
 * database. ProfileChanged, Logout and the Facebook methods change the same Profile, FacebookLoad
 * flag and database. Each network method first re-applies the access token from
 * UserModel.Instance, so the service uses the token current at call time.
 */
using JalnoTo.Models;
using JalnoTo.Services;
using JalnoTo.Services.Social;
using Dralelor.Core.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalnoTo.ViewModels
{
    public class MenuViewModel : BaseViewModel
    {
        /// <summary>
        /// The local store holds the cached profile, the Facebook token and the rate-app answer.
        /// </summary>
        private DralelorDatabase _database;

        /// <summary>
        /// Backing field for Notification; it starts at 0 and is set only by LoadProfile and
        /// Logout.
        /// </summary>
        private int _notification;
        private int _newMessages;
        private readonly IUserService _restUserService;
        public ProfileModel Profile;
        private Command _sendEmail;
        private Command _loadDataProfile;
        /// <summary>
        /// True when a Facebook token is present; cleared on logout, on disconnect and when
        /// LoginFacebook runs without a session.
        /// </summary>
        private bool _facebookLoad;
        

        public MenuViewModel()
        {
            _database = new DralelorDatabase();

            _restUserService = DependencyService.Get<IUserService>();
            // UserModel.Instance.User must be non-null here whether or not IsLogin is true, since
            // AccessToken is read before that check.
            _restUserService.SetToken(UserModel.Instance.User.AccessToken);

            if (UserModel.Instance.IsLogin)
            {
                // GetProfileDB can yield null, which the next check covers.
                Profile = _database.GetProfileDB(UserModel.Instance.User.id);
            }

            // Id, DisplayName and ImageUrl all dereference Profile, so it must never stay null.
            if (Profile == null)
            {
                Profile = new ProfileModel();
            }

            if (String.IsNullOrEmpty(UserModel.Instance.FacebookToken))
            {
                _facebookLoad = false;
            }
            else
            {
                _facebookLoad = true;
            }
        }

        private void SetToken()
        {
            _restUserService.SetToken(UserModel.Instance.User.AccessToken);
        }

        public bool FacebookLoad
        {
            get { return _facebookLoad; }
            set
            {
                _facebookLoad = value;
                OnPropertyChanged("FacebookLoad");
            }
        }

        public int Id
        {
            // Id reads and writes straight through to Profile, so swapping Profile changes it
            // without raising a change notification.
            get { return Profile.Id; }
            set
            {
                Profile.Id = value;

                OnPropertyChanged("Id");
            }
        }

        public string DisplayName
        {
            get { return Profile.DisplayName; }
            set
            {
                // "0" is ignored and the current name is kept; LoadProfile then copies that kept
                // name into the new profile.
                if (value != "0")
                {
                    Profile.DisplayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// Holds the text placed after the id in the picture URI; null is ignored so a known
        /// picture is not cleared, and ImageUrl is notified because it derives from this.
        /// </summary>
        private string _imageUrl
        {
            get { return Profile.Picture; }
            set
            {
                if (value != null)
                {
                    Profile.Picture = value;
                    OnPropertyChanged("ImageUrl");
                }
            }
        }

        public ImageSource ImageUrl
        {
            get
            {
                // With Id 42 and a picture value of "jpg", the URI ends in "/42.jpg"; with no
                // picture the fixed blank.png URI is used.
                if (_imageUrl != null)
                {
                    return
                        ImageSource.FromUri(new Uri("http://www.photos.example/img/img_runn/" + Id.ToString() + "." +
                                                    _imageUrl));
                }

                return ImageSource.FromUri(new Uri("http://www.photos.example/img/img_runn/blank.png"));
            }
        }

        public int Notification
        {
            get { return _notification; }
            set
            {
                _notification = value;
                OnPropertyChanged("Notification");
            }
        }

        /// <summary>
        /// The number of unread private messages, shown on the messages cell.
        /// </summary>
        public int NewMessages
        {
            get { return _newMessages; }
            set
            {
                _newMessages = value;
                OnPropertyChanged("NewMessages");
            }
        }

        public Command SendEmail
        {
            get
            {
                // The command is created once and reused, so every binding gets the same instance.
                return _sendEmail ?? (_sendEmail = new Command(async () =>
                {
                    await LoadSendEmail();
                }
                    ));
            }
        }

        private async Task LoadSendEmail()
        {
            // The error is hidden and the token is set before the busy check, so both happen even
            // when the request is skipped.
            EsconderError();
            SetToken();

            // IsBusy is shared with LoadProfile, so a running request of either kind makes this
            // return at once.
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                await _restUserService.SendEmailForgetPassword(Profile.Email);
            }
            catch (Exception ex)
            {
                // Any exception shows the NoData resource; nothing is rethrown.
                MostrarError(Properties.Resources.NoData);
            }
            finally
            {
                IsBusy = false;
            }
        }


        public Command LoadDataProfile
        {
            get
            {
                return _loadDataProfile ?? (_loadDataProfile = new Command(async () =>
                {
                    await LoadProfile();
                }
                    ));
            }
        }

        private async Task LoadProfile()
        {
            EsconderError();
            SetToken();
            // The flag is refreshed before the busy check, so it tracks the token even when the
            // load is skipped.
            FacebookLoad = !String.IsNullOrEmpty(UserModel.Instance.FacebookToken);

            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // A null response leaves Profile, the counts and the database unchanged, and shows
                // no error.
                var response = await _restUserService.GetProfile<ProfileModel>();

                if (response != null)
                {
                    // The fields are set through their properties first so bindings are notified
                    // before Profile itself is swapped; the swapped profile keeps what they kept.
                    Id = response.Id;
                    DisplayName = response.DisplayName;
                    _imageUrl = response.Picture;
                    response.DisplayName = DisplayName;
                    response.Picture = _imageUrl;
                    Profile = response;
                    // The count of unread friend requests also reaches the tab bar.
                    Notification = Convert.ToInt32(await _restUserService.CheckNewNotifications());
                    // Subscribers receive the count as an int, keyed by the enum name, with
                    // UserModel.Instance as the sender.
                    MessagingCenter.Send(UserModel.Instance, MessageCenterEnum.Notifications.ToString(), Notification);
                    NewMessages = await _restUserService.CheckMessages();
                    // The profile is saved only after both counts arrive; if either call throws,
                    // Profile is already swapped but the database keeps the older copy.
                    _database.SetProfileDB(Profile);
                }
            }
            catch (Exception ex)
            {
                MostrarError(Properties.Resources.NoData);
            }
            finally
            {
                IsBusy = false;
            }
        }

        internal void LoginFacebook()
        {
            if (UserModel.Instance.IsLogin)
            {

                var user = UserModel.Instance;
                var service = DependencyService.Get<IFacebookApiServices>();
                // The handler is attached before login starts, so the token change that login
                // causes is caught.
                user.FacebookChanged += FacebookTokenChanged;

                service.LoginFacebook();
            }
            else
            {
                FacebookLoad = false;
            }
        }

        private void FacebookTokenChanged(object sender, EventArgs args)
        {
            // The handler detaches itself first, so it runs once for each LoginFacebook call.
            UserModel.Instance.FacebookChanged -= FacebookTokenChanged;

            if (String.IsNullOrEmpty(UserModel.Instance.FacebookToken))
            {
                FacebookLoad = false;
            }
            else
            {
                FacebookLoad = true;
            }
            // Whatever token is present is stored, including an empty one when login yielded none.
            _database.SaveFacebookToken(UserModel.Instance.FacebookToken);
        }

        internal void DisconnectFacebook()
        {
            // The token is cleared in memory, in the flag and in storage together.
            UserModel.Instance.FacebookToken = "";
            FacebookLoad = false;
            _database.SaveFacebookToken("");
        }

        /// <summary>
        /// The edition form holds neither the id nor the picture, so the ones shown are kept.
        /// </summary>
        internal void ProfileChanged(ProfileModel profile)
        {
            profile.Id = Id;
            profile.Picture = Profile.Picture;
            Profile = profile;
            // Only DisplayName is notified, since Id and Picture are carried over unchanged.
            OnPropertyChanged("DisplayName");
            _database.SetProfileDB(Profile);
        }

        /// <summary>
        /// Rated opens the store and tells the server; every answer is kept.
        /// </summary>
        internal async Task RateApp(RateAppMessage answer)
        {
            EsconderError();
            try
            {
                if (answer == RateAppMessage.Rated)
                {
                    // The store is opened before the server is told; if RatedApp throws,
                    // SetRateApp is skipped and the answer is not saved.
                    DependencyService.Get<IOtherShareService>().RateApp();
                    SetToken();
                    await _restUserService.RatedApp();
                }
                await _database.SetRateApp(new RateModel { Answer = answer });
            }
            catch (Exception)
            {
                MostrarError(Properties.Resources.NoData);
            }
        }

        /// <summary>
        /// Ends the session: the stored user and the cached lists go, and the header is emptied.
        /// </summary>
        internal void Logout()
        {
            UserModel.Instance.CloseSession();
            _database.RemoveUser();
            _database.RemoveAllCache();

            // An empty profile keeps the getters working, so ImageUrl falls back to the blank
            // picture.
            Profile = new ProfileModel();
            OnPropertyChanged("DisplayName");
            OnPropertyChanged("ImageUrl");
            Notification = 0;
            // The zero count is broadcast so listeners also clear their badge.
            MessagingCenter.Send(UserModel.Instance, MessageCenterEnum.Notifications.ToString(), Notification);
            NewMessages = 0;
            FacebookLoad = false;
        }
    }
}

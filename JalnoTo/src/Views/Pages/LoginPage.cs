/*
 * Builds a code-constructed Xamarin.Forms login screen that offers email/password login, Facebook
 * login, guest access, password recovery and registration. The constructor clears any previous
 * session, LoadControl builds the layout, and SetEvents wires the controls to Login, Register,
 * LoginFacebook, GuestSesion and the recovery view. Credential and Facebook logins go through the
 * page's LoginViewModel, and on success the page removes itself: it pops to the root on iOS and
 * closes the modal elsewhere. Facebook login runs as a chain of one-shot handlers: the UserModel
 * FacebookChanged event, then a "GetFacebookUserInfo" message, then the view-model login. Missing
 * input and login errors are shown in a single red label.
 */
using System;
using JalnoTo.ViewModels;
using JalnoTo.Models;
using JalnoTo.Helpers.Styles;
using JalnoTo.Services.Social;
using JalnoTo.Helpers;

using Xamarin.Forms;
using JalnoTo.Views.Pages.Login;
using JalnoTo.Xamls.Pages.Login;
using JalnoTo.Xamls.Pages;


namespace JalnoTo.Views.Pages
{
    public class LoginPage : PageBase<LoginViewModel>
    {
        #region Xamarin Controls
        /// <summary>
        /// Its visibility and its spinning are both bound to the same IsBusy value in LoadControl,
        /// so it is hidden exactly when it is not running.
        /// </summary>
        Xamarin.Forms.ActivityIndicator _progress;
        Button _loginButton, _registerButton;
        Image _userImage, _passImage;
        Entry _userNameEntry, _userPasswordEntry;

        /// <summary>
        /// On Android, LoadControl rebuilds these with click handlers, and SetEvents then adds tap
        /// recognizers to whichever instances the fields hold at that time.
        /// </summary>
        LoginPageButton _facebookPageButton, _rememberPasswordPageButton, _guestPageButton;

        /// <summary>
        /// A single red status label that holds both the "all fields" message and every login
        /// error. It starts hidden and is hidden again at the start of each login attempt.
        /// </summary>
        Label _noData;
        #endregion Xamarin Controls

        #region Controls

        readonly App _app;
        #endregion

        #region Constructor
        public LoginPage() : base()
        {

            // The flag is read before CloseSession and written back after it, so whatever
            // CloseSession does to the user, a password recovery in progress carries over.
            bool _isRecoveringPassword = UserModel.Instance.User.RecoveringPassword;
            UserModel.Instance.CloseSession();
            UserModel.Instance.User.RecoveringPassword = _isRecoveringPassword;

            NavigationPage.SetHasNavigationBar(this, false);
            _app = new App();
            BackgroundColor = PrinotorBaseColors.LoginBackground;

            // LoadControl must run before SetEvents, because SetEvents attaches handlers to the
            // buttons that LoadControl creates; in the reverse order those fields would still be
            // null.
            LoadControl();
            SetEvents();
        }
        #endregion

        #region Override Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // If a login finished while another page covered this one (registration), the page
            // removes itself when it reappears: iOS pops it from the stack, Android closes the modal.
            Device.OnPlatform(
                iOS: () =>
                {
                    if (UserModel.Instance.IsLogin)
                    {
                        Navigation.PopAsync(true);
                    }
                },

                Android: () =>
                {
                    if (UserModel.Instance.IsLogin)
                    {
                        Navigation.PopModalAsync(true);
                    }
                },

                Default: () => { }
            );
        }
        #endregion

        #region Methods
        void LoadControl()
        {

            // Its text starts as the "all fields" message; the Facebook and login paths overwrite
            // it with LoginError before showing it.
            _noData = new Label { Text = JalnoTo.Properties.Resources.AllFields, IsVisible = false, TextColor = Color.Red };

            Image LogoImage = new Image
            {
                Source = Device.OnPlatform(
                    iOS: "Icon.png",
                    Android: "Icon.png",
                    WinPhone: "Resources/Icon.png")
            };


            _userImage = new Image { HeightRequest = 30, Source = Device.OnPlatform(
                    iOS: "user_Name.png",
                    Android: "user_Name.png",
                    WinPhone: "Resources/user_Name.png")
            };

            _userNameEntry = new Entry { Placeholder = Properties.Resources.User_Mail, HorizontalOptions = LayoutOptions.FillAndExpand };

            StackLayout UserNameStackLayout = new StackLayout
            {
                Children =
                    {
                       _userImage,
                        _userNameEntry
                    },
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 5, 0, 5)
            };

            _passImage = new Image { HeightRequest = 30, Source = Device.OnPlatform(
                    iOS: "user_Pass.png",
                    Android: "user_Pass.png",
                    WinPhone: "Resources/user_Pass.png")
            };

            // IsPassword masks the typed characters, and its Text is passed unchanged to
            // ExecuteLogin.
            _userPasswordEntry = new Entry { Placeholder = Properties.Resources.Password, HorizontalOptions = LayoutOptions.FillAndExpand, IsPassword = true };

            StackLayout UserPasswordStackLayout = new StackLayout
            {
                Children =
                    {
                       _passImage,
                        _userPasswordEntry
                    },
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 5, 0, 5)
            };


            // The wrapper views go into the layout, while their inner botonButton is kept in a
            // field so that SetEvents can hook its Clicked event.
            var ButtonLogin = new ButtonResaltado(JalnoTo.Properties.Resources.Enter);
            _loginButton = ButtonLogin.botonButton;

            var ButtonRegister = new ButtonNoResaltado(JalnoTo.Properties.Resources.LoginNewUser);
            _registerButton = ButtonRegister.botonButton;

            StackLayout LoginButtonStackLayout = new StackLayout
            {
                Children =
                    {
                        ButtonLogin,
                        ButtonRegister
                    },
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 0, 0, 5)
            };

            _progress = new Xamarin.Forms.ActivityIndicator
            {
                IsEnabled = true

            };

            // Both bindings resolve the "IsBusy" path against the page's BindingContext.
            _progress.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");

            _progress.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            StackLayout ProgressBar = new StackLayout
            {
                Children =
                    {
                        _progress,
                        _noData
                    },
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
            };


            // These default buttons get no click handler here; interaction comes only from the tap
            // recognizers that SetEvents adds.
            _facebookPageButton = new LoginPageButton(Device.OnPlatform(
                iOS: "facebook.png",
                Android: "user_facebook.png",
                WinPhone: "Resources/user_facebook.png"),
                    JalnoTo.Properties.Resources.LoginEnterWithFacebook);


            _rememberPasswordPageButton = new LoginPageButton(Device.OnPlatform(
                iOS: "rememberPass.png",
                Android: "rememberPass.png",
                WinPhone: "Resources/rememberPass.png"),
                JalnoTo.Properties.Resources.LoginRememberPassword);

            _guestPageButton = new LoginPageButton(Device.OnPlatform(
                iOS: "guestSession.png",
                Android: "guestSession.png",
                WinPhone: "Resources/guestSession.png"),
                    JalnoTo.Properties.Resources.LoginEnterAsGuest);

            // On Android the three buttons are replaced with versions that use the "35" icon files
            // and take a click handler in the constructor; the OnPlatform calls inside still pick
            // the Android file name.
            if (Device.OS == TargetPlatform.Android)
            {
                _facebookPageButton = new LoginPageButton(Device.OnPlatform(
                iOS: "facebook.png",
                Android: "user_facebook35.png",
                    WinPhone: "Resources/user_facebook.png"),
                        JalnoTo.Properties.Resources.LoginEnterWithFacebook,
                        (sender, e) => { LoginFacebook(); }
                );


                _rememberPasswordPageButton = new LoginPageButton(Device.OnPlatform(
                iOS: "rememberPass.png",
                Android: "rememberPassword35.png",
                WinPhone: "Resources/rememberPass.png"),
                    JalnoTo.Properties.Resources.LoginRememberPassword,
                        (sender, e) =>
                     {
                         Navigation.PushModalAsync(new RecoveryPasswordView());
                     });

                _guestPageButton = new LoginPageButton(Device.OnPlatform(
                iOS: "guestSession.png",
                Android: "guestsession35.png",
                WinPhone: "Resources/guestSession.png"),
                        JalnoTo.Properties.Resources.LoginEnterAsGuest,
                         (sender, e) => { GuestSesion(); }
                        );
            }

            // The top padding comes from OnPlatform(40, 40, 20): 40 on iOS and Android, and 20 on
            // WinPhone.
            var LogoStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                    {
                        LogoImage
                    },
                Padding = new Thickness(0, Device.OnPlatform(40, 40, 20), 0, 0)
            };

            var DataStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.White,
                Padding = new Thickness(15, 15, 15, 0),
                Children =
                    {
                        UserNameStackLayout,
                        UserPasswordStackLayout,
                        ProgressBar,
                        LoginButtonStackLayout
                    }
            };

            // A vertical stack, the StackLayout default, so the Facebook, recovery and guest
            // buttons sit one below another.
            var LoginButtonStackLayout2 = new StackLayout
            {
                Children =
                    {
                        _facebookPageButton,
                        _rememberPasswordPageButton,
                        _guestPageButton
                    },
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var LowStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Children =
                    {
                        LoginButtonStackLayout2
                    },
                BackgroundColor = PrinotorBaseColors.GrisSearchIos,
                Padding = new Thickness(15, 15, 15, 15)
            };

            // Spacing 0 makes the logo, form and grey button bands touch, with no gaps.
            var stackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Children =
                    {
                        LogoStackLayout,
                        DataStackLayout,
                        LowStackLayout
                    },
                Spacing = 0
            };

            // Tablets get a fixed logo height of 150, and the grey lower band fills the remaining
            // height instead of sitting at the end.
            if(Device.Idiom == TargetIdiom.Tablet)
            {
                LogoImage.HeightRequest = 150;
                DataStackLayout.VerticalOptions = LayoutOptions.StartAndExpand;
                LowStackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            }

            // Android gets the form inside a ScrollView; the other platforms get it directly.
            Content = Device.OnPlatform<View>(stackLayout,
                new ScrollView()
                {
                    Content = stackLayout
                },
            stackLayout);
        }

        /// <summary>
        /// Login and register use the buttons' Clicked events, while the three LoginPageButtons get
        /// tap recognizers, each of which runs the same action as its Android click handler.
        /// </summary>
        void SetEvents()
        {
            _loginButton.Clicked += (sender, e) =>
            {
                Login();
            };

            _registerButton.Clicked += (sender, e) =>
            {
                Register();
            };

            TapGestureRecognizer _recoveryTap = new TapGestureRecognizer();
            _recoveryTap.Tapped += (sender, e) => { Navigation.PushModalAsync(new RecoveryPasswordView()); };
            _rememberPasswordPageButton.GestureRecognizers.Add(_recoveryTap);


            TapGestureRecognizer _facebookPageButtonRecognizer = new TapGestureRecognizer();
            _facebookPageButtonRecognizer.Tapped += (sender, e) => { LoginFacebook(); };
            _facebookPageButton.GestureRecognizers.Add(_facebookPageButtonRecognizer);
           

            TapGestureRecognizer _guestPageButtonRecognizer = new TapGestureRecognizer();
            _guestPageButtonRecognizer.Tapped += (sender, e) => { GuestSesion(); };
            _guestPageButton.GestureRecognizers.Add(_guestPageButtonRecognizer);
        }

        /// <summary>
        /// Enters as a guest: it marks the user as not logged in, sends "LoginChangeFilter", and
        /// then leaves the page. iOS pops to the root, where the page sits on the navigation stack;
        /// Android and WinPhone close the modal. Any other platform gets no navigation.
        /// </summary>
        void GuestSesion()
        {
            UserModel.Instance.IsLogin = false;

            MessagingCenter.Send<Page>(this, "LoginChangeFilter");

            Device.OnPlatform(
                iOS: () =>
                {
                    Navigation.PopToRootAsync();
                },

                Android: () =>
                {
                    Navigation.PopModalAsync();
                },

                WinPhone: () =>
                {
                    Navigation.PopModalAsync();
                }
            );

        }
        /// <summary>
        /// The FacebookChanged handler is attached before LoginWithFacebook is called, so a token
        /// change raised during that call is not missed. "LoginChangeFilter" is sent right away,
        /// before the outcome of the login is known.
        /// </summary>
        public void LoginFacebook()
        {

            _noData.IsVisible = false;

            UserModel.Instance.FacebookChanged += FacebookTokenChanged;

            ViewModel.LoginWithFacebook();

            MessagingCenter.Send<Page>(this, "LoginChangeFilter");
        }

        /// <summary>
        /// This is a one-shot handler: it detaches itself first, so a later token change does not
        /// restart the flow. A non-empty token leads on to fetching the user info, and a null or
        /// empty token shows the login error.
        /// </summary>
        void FacebookTokenChanged(object s, EventArgs e)
        {

            UserModel myInstance = UserModel.Instance;

            myInstance.FacebookChanged -= FacebookTokenChanged;
            if (!string.IsNullOrEmpty(myInstance.FacebookToken))
            {

                // The subscription is made before GetFacebookInfoUser is called, so the reply
                // cannot arrive with no listener. The callback moves to the main thread because it
                // touches the UI, and it unsubscribes at once so each request is handled only
                // once.
                MessagingCenter.Subscribe<IFacebookApiServices, Helpers.SocialEnums.FacebookMessageStatus>(this, "GetFacebookUserInfo", (sender, args) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Unsubscribe<IFacebookApiServices, Helpers.SocialEnums.FacebookMessageStatus>(this, "GetFacebookUserInfo");

                        if (Helpers.SocialEnums.FacebookMessageStatus.GetInfoSuccesfull == args)
                        {
                            FacebookEmailChanged();
                        }

                        else
                        {
                            _noData.Text = Properties.Resources.LoginError;
                            _noData.IsVisible = true;
                        }
                    });

                });

                ViewModel.GetFacebookInfoUser();

                // Returns here so that the error lines below run only when the token is missing.
                return;
            }

            _noData.Text = Properties.Resources.LoginError;

            _noData.IsVisible = true;
        }

        /// <summary>
        /// The final Facebook step needs both FacebookID and Email; if either is null or empty, no
        /// login happens and only IsBusy is cleared. Otherwise the awaited view-model result
        /// chooses between leaving the page and showing the error. Leaving pops to the root on iOS
        /// and closes the modal on Android and WinPhone. Both outcomes are posted to the main
        /// thread.
        /// </summary>
        async void FacebookEmailChanged()
        {
            UserModel myInstance = UserModel.Instance;
            if (!string.IsNullOrEmpty(myInstance.FacebookID) && !string.IsNullOrEmpty(myInstance.Email))
            {
                bool status = await ViewModel.ExecuteLoginFacebook();

                Action popToRoot = null, loginError = null;

                if (status)
                {
                    if (popToRoot == null)
                        popToRoot = () =>
                    {
                        Device.OnPlatform(
                            iOS: () => { Navigation.PopToRootAsync(true); },
                            Android: () => { Navigation.PopModalAsync(true); },
                            WinPhone: () => { Navigation.PopModalAsync(true); }
                        );
                    };

                    Device.BeginInvokeOnMainThread(popToRoot);

                }
                else
                {
                    if (loginError == null)
                        loginError = () =>
                    {
                        _noData.Text = Properties.Resources.LoginError;

                        _noData.IsVisible = true;
                    };

                    Device.BeginInvokeOnMainThread(loginError);
                }
            }
            // Clears the busy state on every path that reaches this line, including the case where
            // the ID or email is missing.
            Device.BeginInvokeOnMainThread(() => IsBusy = false);
        }

        /// <summary>
        /// Shows RegisterPage inside its own NavigationPage, pushed modally, with the bar hidden on
        /// the inner page. If a login completes there, OnAppearing removes this page once the modal
        /// closes.
        /// </summary>
        public async void Register()
        {
            RegisterPage vista = new RegisterPage();
            NavigationPage vistamodal = new NavigationPage(vista);
            NavigationPage.SetHasNavigationBar(vista, false);

            await Navigation.PushModalAsync(vistamodal);

		}

        public async void Login()
        {
            _noData.IsVisible = false;

            if (string.IsNullOrEmpty(_userNameEntry.Text) || string.IsNullOrEmpty(_userPasswordEntry.Text))
            {
                _noData.Text = Properties.Resources.AllFields;
                _noData.IsVisible = true;
                return;
            }

            bool status = await ViewModel.ExecuteLogin(_userNameEntry.Text, _userPasswordEntry.Text);

            if (status)
            {

                // MessagingCenter delivers messages synchronously, so subscribers handle
                // "LoginChangeFilter" before IsLogin is set to true on the next line.
                MessagingCenter.Send<Page>(this, "LoginChangeFilter");
                UserModel.Instance.IsLogin = true;

                Action pop = null, popToRootIos = null, popModalAndroid = null;
                if (pop == null)
                    pop = () =>
                {
                    Navigation.PopModalAsync();
                };

                if (popToRootIos == null)
                    popToRootIos = () =>
                {
                    Navigation.PopToRootAsync(true);
                };

                if (popModalAndroid == null)
                    popModalAndroid = () =>
                {
                    Navigation.PopModalAsync();
                };

                // The positional order is iOS, Android, WinPhone. iOS pops to the root page with
                // animation, and the other two close the modal. Three Actions pick the generic
                // OnPlatform<Action>, which returns this platform's action; it is then run.
                Device.OnPlatform(
                    popToRootIos,
                    popModalAndroid,
                    pop
                ).Invoke();
            }

            else
            {
                // A failed login leaves both entries as typed, so the user can correct them and
                // try again.
                _noData.Text = Properties.Resources.LoginError;

                _noData.IsVisible = true;
            }

        }
        #endregion
    }
}

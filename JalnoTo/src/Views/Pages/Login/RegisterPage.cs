/*
 * Builds a code-only registration page with email, display name, password and repeat-password
 * fields, a terms-of-use row and Register and Cancel buttons, and validates the input before
 * asking the view model to register. The constructor builds every control, then wires the button
 * handlers, so the handlers always find their buttons. Most fields are bound by property name to
 * the binding context, while the repeat-password entry is read only in code. Errors are shown
 * through a single red label whose container is hidden at the start of each attempt. The terms row
 * opens a conditions page on the same view model, and OnAppearing refreshes the check image from
 * AcceptConditions when the user comes back.
 */
using JalnoTo.Helpers.Styles;
using JalnoTo.ViewModels;
using JalnoTo.Xamls.Pages.Login;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalnoTo.Views.Pages.Login
{
    class RegisterPage : PageBase<RegisterViewModel>
    {
        /// <summary>
        /// Shared colour and font used by every field label and by the terms-of-use label.
        /// </summary>
        Color labelColor = List.GrisOscuro;
        Font labelFont = List.TitleBold;
        Title _title;
        ActivityIndicator _progress;
        Button _registerButton;
        Label _userNameLabel;
        Entry _userNameEntry;
        Label _userMailLabel;
        Entry _userMailEntry;
        Label _userPasswordLabel, _userPasswordLabel2;
        Entry _userPasswordEntry, _userPasswordEntry2;
        Image _conditionImage;
        Button _backToLogin;
        Label _textEmpty;
        StackLayout _errorMessageStack;

        public RegisterPage()
        {
            BackgroundColor = Color.White;
            // LoadControls must come before SetEvents, because SetEvents subscribes to
            // _registerButton and _backToLogin, which are null until LoadControls creates them.
            LoadControls();
            SetEvents();
        }

        void LoadControls()
        {
            _title = new Title(Properties.Resources.RegisterTitle) { Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold), HorizontalOptions = LayoutOptions.StartAndExpand };
            _progress = new ActivityIndicator { IsEnabled = true };
            // Visibility and spinning are both bound to IsBusy, so the indicator appears and
            // animates only while the view model reports that it is busy.
            _progress.SetBinding(IsVisibleProperty, "IsBusy");
            _progress.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            // The error display is built early because it reads ViewModel.ErrorMessage, so
            // ViewModel must already be set when the constructor runs.
            LoadMessageErrorDisplays();

            // Android gets 20 of top padding. WinPhone passes null, so it keeps its default
            // padding. Every other platform gets 200 of bottom padding.
            Device.OnPlatform(
                Android: () => Padding = new Thickness(15, 20, 15, 0),
                WinPhone: null,
                Default: () => Padding = new Thickness(15, 0, 15, 200));
            
            _userMailLabel = new Label
            {
                Text = Properties.Resources.RegisterEmail + "*",
                TextColor = labelColor,
                Font = labelFont,
            };
            _userMailEntry = new Entry
            {
                Placeholder = Properties.Resources.RegisterEmail,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            _userMailEntry.SetBinding(Entry.TextProperty, "UserMail");
            _userNameLabel = new Label
            {
                Text = Properties.Resources.RegisterShowName + "*",
                TextColor = labelColor,
                Font = labelFont,
            };
            _userNameEntry = new Entry
            {
                Placeholder = Properties.Resources.RegisterShowName,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            _userNameEntry.SetBinding(Entry.TextProperty, "UserName");
           
            _userPasswordLabel = new Label
            {
                Text = Properties.Resources.RegisterPassword + "*",
                TextColor = labelColor,
                Font = labelFont,
            };
            _userPasswordEntry = new Entry
            {
                IsPassword = true,
                Placeholder = Properties.Resources.RegisterPassword,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            _userPasswordEntry.SetBinding(Entry.TextProperty, "Pass");

            _userPasswordLabel2 = new Label
            {
                Text = Properties.Resources.RegisterRepeatPassword + "*",
                TextColor = labelColor,
                Font = labelFont,
            };
            // This entry has no binding. Register reads its Text directly only to compare it with
            // the first password.
            _userPasswordEntry2 = new Entry
            {
                IsPassword = true,
                Placeholder = Properties.Resources.RegisterRepeatPassword,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            _conditionImage = new Image();
            // AcceptSource holds the check_on or check_off image name that OnAppearing picks from
            // AcceptConditions.
            _conditionImage.SetBinding(Image.SourceProperty, "AcceptSource");
            var conditionLabel = new Label
            {
                Text = Properties.Resources.RegisterTermsOfUse,
                TextColor = labelColor,
                Font = labelFont,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var stackSource = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { _conditionImage, conditionLabel },
                Padding = new Thickness(0, 0, 0, 10)
            };
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // The conditions page gets this page's own ViewModel, so accepting the terms there
                // changes AcceptConditions here. OnAppearing then updates the check image after
                // the page is popped.
                Navigation.PushAsync(new ConditionsPageView(ViewModel));
            };
            stackSource.GestureRecognizers.Add(tapGestureRecognizer);

            var registerButton = new ButtonResaltado(Properties.Resources.Register);
            _registerButton = registerButton.botonButton;
            // The Register button stays disabled until AcceptConditions is true.
            _registerButton.SetBinding(IsEnabledProperty,"AcceptConditions");

            var backButton = new ButtonNoResaltado(Properties.Resources.Cancel);
            _backToLogin = backButton.botonButton;
            var buttonStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { registerButton, backButton },
                VerticalOptions = LayoutOptions.EndAndExpand
            };

          
            Content = new ScrollView()
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        _title,
                        _progress,
                        _userMailLabel,_userMailEntry,
                        _userNameLabel, _userNameEntry,
                        _userPasswordLabel, _userPasswordEntry,
                        _userPasswordLabel2,_userPasswordEntry2 ,
                        stackSource,
                        _errorMessageStack,
                        buttonStack
                    },
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 30, 0, 30),
                    BackgroundColor = Color.White,
                    Spacing =Device.OnPlatform(5,10,2)
                    
                },
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }

        void SetEvents()
        {
            _registerButton.Clicked += (object sender, EventArgs e) => Register();
            _backToLogin.Clicked += (object sender, EventArgs e) => BackToLogin();
        }

        async void Register()
        {
            // Any message from a previous attempt is hidden first, so only the result of this
            // attempt is shown.
            _errorMessageStack.IsVisible = false;
            // Checks run in order and stop at the first failure: any empty field shows AllFields,
            // then a bad email format shows FomatError, then a short password shows ShortPass,
            // then a mismatch shows PassMatch.
            if (
                !string.IsNullOrEmpty(_userPasswordEntry.Text) &&
                !string.IsNullOrEmpty(_userNameEntry.Text) &&
                !string.IsNullOrEmpty(_userMailEntry.Text) &&
                !string.IsNullOrEmpty(_userPasswordEntry2.Text)
            )
            {
                if (ViewModel.IsValidEmailId(_userMailEntry.Text))
                {
                    // The password needs at least 6 characters. For example, "abc12" has length 5,
                    // so this shows ShortPass, while "abc123" passes on to the match check.
                    if (!(string.IsNullOrEmpty(_userNameEntry.Text) || _userPasswordEntry.Text.Length < 6))
                    {
                        // The comparison is exact and case-sensitive, so "Secret1" and "secret1"
                        // lead to PassMatch.
                        if (_userPasswordEntry.Text == _userPasswordEntry2.Text)
                        {
                            // RegisterUser is called only after every local check has passed, and
                            // this method waits for its integer status.
                            var status = await ViewModel.RegisterUser();
                            // Only 1 (registered and logged in: this modal closes, and the login
                            // page under it closes itself when it reappears) and -2 (user already
                            // exists) are handled. Any other status leaves the page as it is with
                            // no message.
                            switch (status)
                            {
                                case 1:
                                    // The message is sent before this modal is popped.
                                    MessagingCenter.Send<Page>(this, "LoginChangeFilter");
                                    await Navigation.PopModalAsync(true);
                                    break;
                                case -2:
                                    MostrarError(Properties.Resources.UserExists);
                                break;
                            }
                        }
                        else
                        {
                            MostrarError(Properties.Resources.PassMatch);
                        }
                    }
                     else
                    {
                        MostrarError(Properties.Resources.ShortPass);
                    }
                }else
                { MostrarError(Properties.Resources.FomatError); }
            }
            else
            {
                MostrarError(Properties.Resources.AllFields);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This runs on the first display and again after the conditions page is popped, so the
            // check image follows the latest accept state.
            if (ViewModel.AcceptConditions)
            {
                // WinPhone loads the image from a Resources/ path, while iOS and Android use the
                // bare file name.
                ViewModel.AcceptSource = Device.OnPlatform(iOS: "check_on.png", Android: "check_on.png", WinPhone: "Resources/check_on.png");
            }
            else
            {
                ViewModel.AcceptSource = Device.OnPlatform(iOS: "check_off.png", Android: "check_off.png", WinPhone: "Resources/check_off.png");
            }

            // The email entry gets focus because it is the first input field on the page.
            _userMailEntry.Focus();
        }

        void BackToLogin()
        {
            // Cancel closes only this modal page and returns to the login page.
            Navigation.PopModalAsync();
        }

        private void LoadMessageErrorDisplays()
        {
            // The text starts as the current ErrorMessage and then follows the ErrorMessage
            // binding. The Black colour set here is replaced by Red two lines below.
            _textEmpty = new Label { TextColor = Color.Black, Text = ViewModel.ErrorMessage };
            _textEmpty.SetBinding(Label.TextProperty, "ErrorMessage");
            _textEmpty.TextColor = Color.Red;

            _errorMessageStack = new StackLayout
            {
                Children = { _textEmpty },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false
            };

            // The container's visibility follows ShowError, and MostrarError and Register also set
            // it directly.
            _errorMessageStack.SetBinding(IsVisibleProperty, "ShowError");
        }

        /// <summary>
        /// Puts the given message into the red label and makes its container visible.
        /// </summary>
        private void MostrarError(string error)
        {
            _textEmpty.Text = error;
            _errorMessageStack.IsVisible = true;
        }
    }
}

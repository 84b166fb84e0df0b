/*
 * Builds the menu tab around one MenuViewModel that every handler shares, refreshing the profile
 * each time the page appears while a user is logged in. The Facebook switch is kept in step with
 * FacebookLoad by hand in both directions. A "ProfileChanged" message hands a new profile to the
 * view model. Most taps push a menu page. Rating goes through an action sheet, and logout tells
 * the view model, broadcasts "Logout" and then shows the login page modally.
 */
using System;
using JalnoTo.Models;
using JalnoTo.ViewModels;
using JalnoTo.Views.Pages;
using JalnoTo.Views.Pages.Menu;
using JalnoTo.Views.Pages.Profile;
using JalnoTo.Xamls.Pages.Login;
using JalnoTo.Xamls.Pages.Profile;
using Xamarin.Forms;

namespace JalnoTo.Xamls.Pages.Menu
{
    /// <summary>
    /// Menu tab: the profile header and the way into the profile, password, notifications,
    /// messages, Facebook, terms, rating and log out.
    /// </summary>
    public partial class MenuPageView : ContentPage, ILazyLoad
    {
        /// <summary>
        /// The same instance is the binding context, so the XAML and the handlers read the same
        /// state.
        /// </summary>
        private readonly MenuViewModel viewModel;

        public MenuPageView()
        {
            viewModel = new MenuViewModel();
            BindingContext = viewModel;
            InitializeComponent();

            // The switch has no binding back, so the page keeps it and FacebookLoad in step.
            FacebookCell.SwitchIsToggled = viewModel.FacebookLoad;
            FacebookCell.ConnectSwitch.Toggled += OnFacebookToggled;
            // When the view model changes FacebookLoad, for instance after a Facebook login
            // finishes, the switch is moved to match. Any Toggled this raises carries the same
            // value, and OnFacebookToggled ignores it.
            viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "FacebookLoad")
                    FacebookCell.SwitchIsToggled = viewModel.FacebookLoad;
            };

            MessagingCenter.Subscribe<Page, ProfileModel>(this, "ProfileChanged", (sender, profile) =>
            {
                viewModel.ProfileChanged(profile);
            });
        }

        public void LoadData()
        {
            // Skipping while IsBusy means repeated appearances do not start overlapping loads, and
            // a guest triggers no load at all.
            if (!viewModel.IsBusy && UserModel.Instance.IsLogin)
                viewModel.LoadDataProfile.Execute(null);
        }

        /// <summary>
        /// Coming back from a menu page brings the header and the notification count up to date.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadData();
        }

        private void OnFacebookToggled(object sender, ToggledEventArgs e)
        {
            // An equal value means the switch only caught up with the view model, not that the
            // user acted. Returning here avoids logging in or disconnecting a second time.
            if (e.Value == viewModel.FacebookLoad)
                return;

            if (e.Value)
                viewModel.LoginFacebook();
            else
                viewModel.DisconnectFacebook();
        }

        private void OnProfileTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ProfilePageView());
        }

        private void OnProfileEditTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ProfileEditionPageView(viewModel.Profile));
        }

        private void OnChangePasswordTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ChangePasswordPage());
        }

        private void OnNotificationsTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new NotificationsPage());
        }

        private void OnPrivateMessagesTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PrivateMessagesPageView());
        }

        private void OnTermsTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ConditionsPageView());
        }

        private async void OnRateAppTapped(object sender, EventArgs e)
        {
            var rated = Properties.Resources.RateAppRated;
            var never = Properties.Resources.RateAppNever;
            var later = Properties.Resources.RateAppLater;

            // With no cancel or destroy button, the sheet offers only the three texts. An answer
            // that matches none of them does nothing.
            var answer = await DisplayActionSheet(Properties.Resources.RateApp, null, null, rated, never, later);

            if (answer == rated)
                await viewModel.RateApp(RateAppMessage.Rated);
            else if (answer == never)
                await viewModel.RateApp(RateAppMessage.Never);
            else if (answer == later)
                await viewModel.RateApp(RateAppMessage.Later);
        }

        /// <summary>
        /// The calendar, runners and agenda empty themselves on "Logout"; the login page follows.
        /// </summary>
        private void OnLogoutTapped(object sender, EventArgs e)
        {
            viewModel.Logout();
            // The view model is logged out before "Logout" is sent, and the login page is pushed
            // only after the subscribers have emptied their data.
            MessagingCenter.Send<Page>(this, "Logout");
            Navigation.PushModalAsync(new LoginPage());
        }
    }
}

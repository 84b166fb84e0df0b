/*
 * Builds the main tabbed screen from five child pages and checks the stored session by requesting
 * the user's profile from the user service. When UserModel reports a login, the access token is
 * handed to the service before the request. A missing profile, or a failed call when no service
 * was assigned, clears the login flag and opens the login page in a way that depends on the
 * platform. Switching tabs asks the newly shown page to load its data, so each tab loads when it
 * is shown.
 */
using System;
using Dralelor.Core.Interfaces;
using JalnoTo.Helpers.Styles;
using JalnoTo.Models;
using JalnoTo.Xamls.Pages.Calendar;
using JalnoTo.Views.Pages.Results;
using JalnoTo.Views.Pages.Runners;
using JalnoTo.Views.Pages.Scheduler;
using JalnoTo.Xamls.Pages.Menu;
using Xamarin.Forms;

namespace JalnoTo.Views.Pages {
    public class IndexPage : TabbedPage
    {
        private SchedulerPage _schedulerTab;
        private CalendarPageView _calendarTab;
        private ResultsRacesPage _resultsTab;
        private ResultsRunnersPage _runnersTab;
        private MenuPageView _menuTab;
        /// <summary>
        /// Assigned only in the parameterless constructor, and only when UserModel reports a login;
        /// otherwise it stays null.
        /// </summary>
        private IUserService _restUserService;
        private bool _loaded;
        #region Constructor
        public IndexPage() {
            LoadPages();
            if (UserModel.Instance.IsLogin)
            {
                _restUserService = DependencyService.Get<IUserService>();
                _restUserService.SetToken(UserModel.Instance.User.AccessToken);
            }           
            // Execute starts the async profile load and returns at its first await, so the
            // constructor finishes before the profile request completes.
            LoadDataProfile.Execute(null);

        }

        #endregion

        private Command _loadDataProfile;

        public Command LoadDataProfile
        {
            get
            {
                // Created on first access and then cached, so every read returns the same command
                // instance.
                return _loadDataProfile ?? (_loadDataProfile = new Command(async () =>
                {
                    await LoadProfile();
                }));
            }
        }
        private async System.Threading.Tasks.Task LoadProfile()
        {
            // Page.IsBusy also acts as a reentry guard: a second call while a load is running
            // returns at once.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                try
                {
                    var profile = await _restUserService.GetProfile<ProfileModel>();
                    // A non-null profile is the only outcome that keeps the user marked as logged
                    // in.
                    if (profile != null)
                    {
                        UserModel.Instance.IsLogin = true;
                    }
                    else
                    {
                        UserModel.Instance.IsLogin = false;
                        LoadLogin();
                    }
                }
                catch (Exception e)
                {
                    // Without a session the service was never assigned and the sign-in opens; a
                    // request that fails (no network) keeps the restored session.
                    if (_restUserService != null)
                        return;
                    UserModel.Instance.IsLogin = false;
                   
                    LoadLogin();
                }
            }
            finally
            {
                // Reset in finally so that a failed load, or the early return in the catch, still
                // allows a later retry.
                IsBusy = false;
            }
        }

        private void LoadLogin()
        {
            var presentLogin = new Action(() =>
            {
                UserModel.Instance.IsLogin = false;
                Navigation.PushModalAsync(new LoginPage());
            });

            // Device.OnPlatform returns one of the three actions in the order iOS, Android,
            // Windows Phone, and Invoke runs it. On iOS the login page is pushed onto the
            // navigation stack with the bar hidden; on the other two platforms it is shown
            // modally.
            Device.OnPlatform(() =>
            {
                UserModel.Instance.IsLogin = false;
                NavigationPage.SetHasNavigationBar(this, false);
                Navigation.PushAsync(new LoginPage());
            },
                () =>
                {
                    UserModel.Instance.IsLogin = false;
                    Navigation.PushModalAsync(new LoginPage());
                },
                presentLogin).Invoke();
        }

        #region Constructor

        /// <summary>
        /// Sets only the login flag and, for a non-guest, pushes the login page; this overload adds
        /// no tabs and starts no profile load.
        /// </summary>
        public IndexPage(bool invitado)
        {
            if (invitado) {
                UserModel.Instance.IsLogin = false;
            }
            else {
                UserModel.Instance.IsLogin = true;
                Navigation.PushAsync(new LoginPage());
                NavigationPage.SetHasNavigationBar(this, false);
            }
        }

        #endregion

        public void LoadPages()
        {
            BackgroundColor = PrinotorBaseColors.Accent;
            Padding = new Thickness(0, 0, 0, 0);
            // The title is the Back resource on iOS and blank on the other platforms.
            Title = Device.OnPlatform(Properties.Resources.Back, Properties.Resources.Blank, Properties.Resources.Blank);
            NavigationPage.SetHasNavigationBar(this, false);

            // Each icon path is chosen per platform: under TabIcons on iOS, a bare file name on
            // Android, and under Resources on Windows Phone.
            _calendarTab = new CalendarPageView
            {
                Title = Device.OnPlatform(Properties.Resources.Calendar, Properties.Resources.Calendar, Properties.Resources.Calendar),
                Icon = (FileImageSource)Device.OnPlatform("TabIcons/calendar_normal.png", "calendar_normal.png", "Resources/calendar_normal.png")
            };

            _schedulerTab = new SchedulerPage
            {
                Title = Device.OnPlatform(Properties.Resources.Scheduler, Properties.Resources.Scheduler, Properties.Resources.Scheduler),
                Icon = (FileImageSource)Device.OnPlatform("TabIcons/dashboard_normal.png", "dashboard_normal.png", "Resources/dashboard_normal.png")
            };

            _resultsTab = new ResultsRacesPage
            {
                Title = Device.OnPlatform(Properties.Resources.Results, Properties.Resources.Results, Properties.Resources.Results),
                Icon = (FileImageSource)Device.OnPlatform("TabIcons/resultados_normal.png", "resultados_normal.png", "Resources/resultados_normal.png")
            };

            _runnersTab = new ResultsRunnersPage
            {
                Title = Device.OnPlatform(Properties.Resources.Runners, Properties.Resources.Runners, Properties.Resources.Runners),
                Icon = (FileImageSource)Device.OnPlatform("TabIcons/corredores_normal.png", "corredores_normal.png", "Resources/corredores_normal.png")
            };

            // No title or icon is assigned to the menu tab here.
            _menuTab = new MenuPageView();

            // Insertion order sets the tab order: calendar, scheduler, results, runners, menu.
            Children.Add(_calendarTab);
            Children.Add(_schedulerTab);
            Children.Add(_resultsTab);
            Children.Add(_runnersTab);
            Children.Add(_menuTab);
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            // Every child must implement ILazyLoad; the cast throws InvalidCastException for any
            // page that does not.
            if (CurrentPage != null)
            {
                ((ILazyLoad)CurrentPage).LoadData();
            }
        }
    }
}

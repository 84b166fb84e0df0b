/*
 * Opens the login page by relaunching the app with no stored session, then goes through login by
 * e-mail, guest entry, registration, password recovery and login through Facebook against
 * TestServer's store. Each test checks what the screen shows, the in-memory UserModel session and
 * the user stored in DralelorDatabase. A login or registration must send "LoginChangeFilter" once.
 * The sign-in through Facebook is steered by the JALNOTO_FACEBOOK_ACCOUNT variable. Accounts and
 * passwords a test changes in the store are restored in finally blocks, since the store is shared
 * with the other tests.
 */
using System;
using System.Linq;
using Android;
using JalnoTo.Helpers.MenuCell;
using JalnoTo.Models;
using JalnoTo.Services;
using JalnoTo.ViewModels;
using JalnoTo.Views.Pages;
using JalnoTo.Xamls.Pages.Login;
using Xamarin.Forms;
using Xunit;
using static JalnoTo.Tests.UserActions;
using R = JalnoTo.Properties.Resources;

namespace JalnoTo.Tests
{
    /// <summary>
    /// The login screen, from the login page as it opens over the tabs when no
    /// session is stored, against the server stand-in.
    /// </summary>
    [Collection("App")]
    public class LoginTests
    {
        readonly AppFixture _app;

        public LoginTests(AppFixture app)
        {
            // The fixture is the one shared instance, so the app and its stored user carry over
            // from earlier tests.
            _app = app;
        }

        /// <summary>The login and register pages' buttons show their text padded (ButtonDralelor).</summary>
        static string Btn(string text) => "  " + text + "  ";

        /// <summary>The app started with no session stored: the login page opens over the tabs.</summary>
        void OpenLogin()
        {
            // Without both a stored user and an in-memory session, the relaunch has nothing to
            // restore and the login page opens.
            new DralelorDatabase().RemoveUser();
            UserModel.Instance.CloseSession();
            _app.Start();
            Wait(() => Screen is LoginPage, "the login page");
        }

        [Fact]
        public void LogInWithEmailAndPassword()
        {
            OpenLogin();
            // Pressing Enter with both fields empty shows AllFields before anything is sent.
            Press(Btn(R.Enter));
            Assert.Contains(R.AllFields, Texts());

            Type(R.User_Mail, "ana@example.com");
            Type(R.Password, "wrong1");
            Press(Btn(R.Enter));
            // The wrong password comes back as LoginError and leaves no session.
            Wait(() => Texts().Contains(R.LoginError), "the login error");
            Assert.False(UserModel.Instance.IsLogin);

            var filterChanged = 0;
            // Counts "LoginChangeFilter" messages so the check below can require exactly one for
            // the login.
            MessagingCenter.Subscribe<Page>(this, "LoginChangeFilter", p => filterChanged++);
            Type(R.Password, "secret1");
            Press(Btn(R.Enter));
            Wait(() => !(Screen is LoginPage), "the login page to close");
            MessagingCenter.Unsubscribe<Page>(this, "LoginChangeFilter");

            // Once the login closes, the calendar tab is on screen.
            Assert.Equal(R.Calendar, Screen.Title);
            Assert.True(UserModel.Instance.IsLogin);
            Assert.Equal(1, filterChanged);
            // The stored user is named by its e-mail and keeps a token, which is what a later
            // launch restores.
            var stored = new DralelorDatabase().GetUser();
            Assert.Equal("ana@example.com", stored.Name);
            Assert.False(string.IsNullOrEmpty(stored.AccessToken));
        }

        [Fact]
        public void EnterAsGuest()
        {
            OpenLogin();
            // A guest reaches the calendar with no session.
            Press(R.LoginEnterAsGuest);

            Assert.Equal(R.Calendar, Screen.Title);
            Assert.False(UserModel.Instance.IsLogin);
        }

        [Fact]
        public void RegisterAcceptingTheTerms()
        {
            try
            {
                OpenLogin();
                Press(Btn(R.LoginNewUser));
                Assert.Contains(R.RegisterTitle, Texts());
                // Register stays disabled until the terms are accepted.
                Assert.False(Find<Button>(Btn(R.Register)).IsEnabled);

                Press(R.RegisterTermsOfUse);
                Assert.IsType<ConditionsPageView>(Screen);
                // The terms page shows a WebView with this fixed address.
                Assert.Equal("http://www.conditions.example/legal/", ((UrlWebViewSource)Tree().OfType<WebView>().Single().Source).Url);
                Press(R.Accept);
                Assert.True(Find<Button>(Btn(R.Register)).IsEnabled);

                // Each check stops at the first problem and shows its text.
                void Register(string mail, string name, string pass, string repeat, string shown)
                {
                    Type(R.RegisterEmail, mail);
                    Type(R.RegisterShowName, name);
                    Type(R.RegisterPassword, pass);
                    Type(R.RegisterRepeatPassword, repeat);
                    Press(Btn(R.Register));
                    // null marks the case expected to succeed, so there is no error text to wait
                    // for.
                    if (shown != null) Wait(() => Texts().Contains(shown), shown);
                }
                // Each call breaks one rule: an empty name, an address without a domain suffix, a
                // short password, two different passwords, and an e-mail already in the store.
                Register("quim@example.com", "", "secret7", "secret7", R.AllFields);
                Register("quim@example", "quimr", "secret7", "secret7", R.FomatError);
                Register("quim@example.info", "quimr", "short", "short", R.ShortPass);
                Register("quim@example.com", "quimr", "secret7", "secret8", R.PassMatch);
                Register("ana@example.com", "quimr", "secret7", "secret7", R.UserExists);

                var filterChanged = 0;
                MessagingCenter.Subscribe<Page>(this, "LoginChangeFilter", p => filterChanged++);
                // The valid registration must close both the register page and the login page
                // beneath it.
                Register("quim@example.com", "quimr", "secret7", "secret7", null);
                Wait(() => Screen.Title == R.Calendar, "both modals to close");
                MessagingCenter.Unsubscribe<Page>(this, "LoginChangeFilter");

                Assert.True(UserModel.Instance.IsLogin);
                Assert.Equal(1, filterChanged);
                // The store keeps the new account with its display name.
                Assert.Contains(TestServer.Store.Users, u => u.Email == "quim@example.com" && u.DisplayName == "quimr");
                var stored = new DralelorDatabase().GetUser();
                Assert.Equal("quim@example.com", stored.Name);
                Assert.False(string.IsNullOrEmpty(stored.AccessToken));
            }
            finally
            {
                // Removed in finally so the e-mail can be registered again on a later run against
                // the same store.
                TestServer.Store.Users.RemoveAll(u => u.Email == "quim@example.com");
            }
        }

        [Fact]
        public void RecoverThePasswordInTwoSteps()
        {
            // The store's own record, so the changed password can be checked and reset.
            var iker = TestServer.Store.Users.Single(u => u.Email == "iker@example.com");
            try
            {
                OpenLogin();
                // Cancel leaves the recovery and returns to the login page.
                Press(R.LoginRememberPassword);
                Press(R.Cancel);
                Assert.IsType<LoginPage>(Screen);

                Press(R.LoginRememberPassword);
                Assert.Contains(R.ForgotPasswordSubTitle12, Texts());
                // An empty e-mail shows AllFields; an unknown one is refused with Error.
                Press(R.SendPassword);
                Wait(() => Texts().Contains(R.AllFields), R.AllFields);
                Type(R.Email, "nobody@example.com");
                Press(R.SendPassword);
                Wait(() => Texts().Contains(R.Error), "the refused e-mail");

                void SendEmail()
                {
                    Type(R.Email, "iker@example.com");
                    Press(R.SendPassword);
                    // Step two is reached only for a known address, and an alert titled
                    // SendPassword is shown.
                    Wait(() => Texts().Contains(R.ForgotPasswordSubTitle22), "step 2");
                    Assert.Equal(R.SendPassword, LastAlert.Title);
                }
                SendEmail();
                // Back returns to step one; the e-mail is sent again to reach step two.
                Press(R.Back);
                Assert.Contains(R.ForgotPasswordSubTitle12, Texts());
                SendEmail();
                // RecoveringPassword marks that a recovery is in progress.
                Assert.True(UserModel.Instance.User.RecoveringPassword);

                void Save(string temp, string pass, string repeat, string shown)
                {
                    Type(R.Email, "iker@example.com");
                    Type(R.TemporaryPassword, temp);
                    Type(R.NewPassword, pass);
                    Type(R.PutRepeatPassword, repeat);
                    Press(R.Save);
                    if (shown != null) Wait(() => Texts().Contains(shown), shown);
                }
                // The checks stop at the first problem: missing fields, different passwords, a
                // short password, then a wrong temporary password refused by the server.
                Save("", "newpass1", "newpass1", R.AllFields);
                Save(iker.TempPass, "newpass1", "newpass2", R.PassMatch);
                Save(iker.TempPass, "short", "short", R.ShortPass);
                Save("wrong-temp", "newpass1", "newpass1", R.PasswordRecoveryError);
                Save(iker.TempPass, "newpass1", "newpass1", null);

                // A successful save returns to the login page, changes the password in the store,
                // clears the recovery flag and leaves no user stored.
                Wait(() => Screen is LoginPage, "back to the login page");
                Assert.Equal("newpass1", iker.Pass);
                Assert.False(UserModel.Instance.User.RecoveringPassword);
                Assert.Null(new DralelorDatabase().GetUser());
            }
            finally
            {
                // Restores the seeded password and clears the temporary one for later tests.
                iker.Pass = "secret6";
                iker.TempPass = null;
            }
        }

        /// <summary>One launch: after a log in the agenda and my results show the runner's
        /// own; after a log out a guest sees the login notice on both and nobody's results.</summary>
        [Fact]
        public void AgendaAndMyResultsFollowALogInAndALogOutInOneLaunch()
        {
            var ana = TestServer.Store.Users.Single(u => u.Email == "ana@example.com");
            OpenLogin();
            Type(R.User_Mail, ana.Email);
            Type(R.Password, ana.Pass);
            Press(Btn(R.Enter));
            Wait(() => !(Screen is LoginPage), "the login page to close");
            // The tabs are the root page of the app's NavigationPage.
            var tabs = (IndexPage)((NavigationPage)Application.Current.MainPage).RootPage;

            // Tab 2 holds the results, where "My resul." opens the runner's own results.
            tabs.CurrentPage = tabs.Children[2];
            Press("My resul.");
            // The collection is kept so the check after the log out can show that the same
            // collection is emptied.
            var myResults = ((ResultsViewModel)Screen.BindingContext).MyResults;
            Wait(() => myResults.Count == ana.Results.Count, "her results");
            Assert.DoesNotContain(R.LoginRequiredMessage, Texts());
            tabs.CurrentPage = tabs.Children[1];
            // The agenda tab holds more than one ListView; only the one whose parent is visible is
            // counted.
            Wait(() => Rows(Tree().OfType<ListView>().First(l => ((VisualElement)l.Parent).IsVisible)).Count == ana.Agenda.Count, "her agenda");
            Assert.DoesNotContain(R.LoginRequiredMessage, Texts());

            // The log out is done from the menu on tab 4, then the user enters as a guest.
            tabs.CurrentPage = tabs.Children[4];
            TapCell(R.Logout);
            Press(R.LoginEnterAsGuest);
            tabs.CurrentPage = tabs.Children[2];
            Press("My resul.");
            Assert.Contains(R.LoginRequiredMessage, Texts());
            Assert.Empty(myResults);
            tabs.CurrentPage = tabs.Children[1];
            Assert.Contains(R.LoginRequiredMessage, Texts());
        }

        [Fact]
        public void LogInWithFacebook()
        {
            // The account variable decides how the sign-in ends: unset is cancelled, and a value
            // gives the account returned.
            const string account = "JALNOTO_FACEBOOK_ACCOUNT";
            var marta = TestServer.Store.Users.Single(u => u.Email == "marta@example.com");
            try
            {
                OpenLogin();
                // Cancelled sign-in, then one without the e-mail permission, then an account the server does not know.
                Environment.SetEnvironmentVariable(account, null);
                Press(R.LoginEnterWithFacebook);
                Wait(() => Texts().Contains(R.LoginError), "the cancelled sign-in");
                // The label calls this account one with no e-mail granted; the server is not
                // reached and LoginError is shown.
                Environment.SetEnvironmentVariable(account, "fb-77;Marta");
                Press(R.LoginEnterWithFacebook);
                Wait(() => Texts().Contains(R.LoginError), "the e-mail not granted");
                Environment.SetEnvironmentVariable(account, "fb-99;Nobody;nobody@example.com");
                Press(R.LoginEnterWithFacebook);
                Wait(() => Texts().Contains(R.LoginError), "the server's refusal");
                // None of the three failures leaves a session.
                Assert.False(UserModel.Instance.IsLogin);

                Environment.SetEnvironmentVariable(account, "fb-77;Marta;marta@example.com");
                Press(R.LoginEnterWithFacebook);
                Wait(() => Screen.Title == R.Calendar, "the login page to close");

                Assert.True(UserModel.Instance.IsLogin);
                // The sign-in with a known e-mail links the Facebook id to the existing account in
                // the store.
                Assert.Equal("fb-77", marta.FacebookId);
                Assert.False(string.IsNullOrEmpty(new DralelorDatabase().GetUser().AccessToken));

                // The same launch: the menu's switch is on, and off once she logs out.
                var tabs = (IndexPage)((NavigationPage)Application.Current.MainPage).RootPage;
                tabs.CurrentPage = tabs.Children[4];
                // The menu's single switch cell; it must turn on by itself in the same launch and
                // go off at the log out.
                var facebook = MenuTests.Cells.OfType<MenuSwitchCell>().Single().ConnectSwitch;
                Wait(() => facebook.IsToggled, "the switch on");
                TapCell(R.Logout);
                Press(R.LoginEnterAsGuest);
                Assert.False(facebook.IsToggled);
            }
            finally
            {
                // Unset and unlinked again so other tests start without a Facebook account.
                Environment.SetEnvironmentVariable(account, null);
                marta.FacebookId = null;
            }
        }
    }
}

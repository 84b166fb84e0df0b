/*
 * Starts the app through the fixture as a phone launch would, and checks what the user sees first.
 * The start test points HOME at a new temporary folder so that the database file and the stored
 * session begin empty. It then restarts the app again and again and checks how the stored session
 * behaves. Restart clears the in-memory session, starts the app and waits until the tab page's
 * stored-session check is done. The second test reads the native action bar to check the tab
 * icons.
 */
using System;
using System.IO;
using System.Linq;
using JalnoTo.Droid;
using JalnoTo.Helpers;
using JalnoTo.Models;
using JalnoTo.Server;
using JalnoTo.Services;
using JalnoTo.Views.Pages;
using Xamarin.Forms;
using Xunit;
using static JalnoTo.Tests.UserActions;
using R = JalnoTo.Properties.Resources;

namespace JalnoTo.Tests
{
    /// <summary>
    /// The app's start, launched through MainActivity as the phone does.
    /// </summary>
    [Collection("App")]
    public class StartTests
    {
        readonly AppFixture _app;

        public StartTests(AppFixture app) => _app = app;

        /// <summary>
        /// Throws unless the main page is a NavigationPage whose root is the IndexPage.
        /// </summary>
        static IndexPage Tabs => (IndexPage)((NavigationPage)Application.Current.MainPage).RootPage;

        /// <summary>A new process: nothing of the session is left in memory.</summary>
        void Restart()
        {
            // The stored session outlives CloseSession, as the check after the second Restart
            // shows.
            UserModel.Instance.CloseSession();
            _app.Start();
            Wait(() => !Tabs.IsBusy, "the stored session's check");
        }

        [Fact]
        public void StartsOnTheTabsAndAsksForALoginOnlyWithoutAnAcceptedSession()
        {
            var home = Environment.GetEnvironmentVariable("HOME");
            var fresh = Directory.CreateTempSubdirectory("jalnoto-fresh-").FullName;
            Directory.CreateDirectory(Path.Combine(fresh, "Documents"));
            // The folder gets its own Documents folder, because the database file is created
            // there.
            Environment.SetEnvironmentVariable("HOME", fresh);
            try
            {
                Restart();
                Assert.IsType<LoginPage>(Screen);
                // Five tabs, in this order.
                Assert.Equal(new[] { R.Calendar, R.Scheduler, R.Results, R.Runners, R.Menu }, Tabs.Children.Select(t => t.Title));
                Assert.True(File.Exists(Path.Combine(fresh, "Documents", "MasterDB.db3")));
                Assert.Equal(Data.Countries.Select(c => c.Name), new DralelorDatabase().GetCountryItems().Select(c => c.Name));

                Type(R.User_Mail, "jordi@example.com");
                Type(R.Password, "secret2");
                // The button's text is matched exactly, padding included.
                Press("  " + R.Enter + "  ");
                Wait(() => !(Screen is LoginPage), "the login to close");

                Restart();
                Assert.True(UserModel.Instance.IsLogin);
                Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
                Assert.Same(Tabs.Children[0], Screen);
                // A second start does not seed the countries again: the count stays equal to
                // Data.Countries.
                Assert.Equal(Data.Countries.Length, new DralelorDatabase().GetCountryItems().Count());

                // With the server out of reach the stored session stays.
                CalendarTests.WithServerDown(Restart);
                Assert.True(UserModel.Instance.IsLogin);
                Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);

                // Without its token on the server, the stored session is turned down at start and
                // the login page comes back.
                TestServer.Store.Tokens.Clear();
                Restart();
                Assert.IsType<LoginPage>(Screen);
                Assert.False(UserModel.Instance.IsLogin);
            }
            finally
            {
                // HOME is restored and the temporary folder deleted even when an assertion fails.
                Environment.SetEnvironmentVariable("HOME", home);
                Directory.Delete(fresh, true);
            }
        }

        [Fact]
        public void TabsShowTheirIconsAndTheNotificationIconsWhileRequestsWait()
        {
            _app.LogIn("ana@example.com", "secret1");
            // Saves the session so that the next start picks it up.
            new App().SaveProfile();
            var store = TestServer.Store;
            // The unread request to user 1 is added only if none exists, so repeated runs don't
            // pile them up.
            if (!store.Friends.Any(f => f.To == 1 && !f.Accepted && !f.Read))
                store.Friends.Add(new Friendship { From = 7, To = 1, Date = Store.Now() });
            _app.Start();
            Wait(() => !Tabs.IsBusy, "the stored session's check");

            var bar = _app.Activity.ActionBar;
            int Icon(int tab) => bar.GetTabAt(tab).Icon;
            Assert.Equal(5, bar.TabCount);
            // Only the selected first tab has its On icon.
            Assert.Equal(new[] { Resource.Drawable.HomeOn, Resource.Drawable.History, Resource.Drawable.Shop, Resource.Drawable.Box, Resource.Drawable.Settings },
                Enumerable.Range(0, 5).Select(Icon));
            Assert.All(Enumerable.Range(0, 5), i => Assert.Equal("", bar.GetTabAt(i).Text));

            Tabs.CurrentPage = Tabs.Children[4];
            Wait(() => Icon(4) == Resource.Drawable.NotificationOn, "the notification icon");
            // Selecting tab 4 while a request waits switches it to NotificationOn and sets tab 0
            // back to Home.
            Assert.Equal(Resource.Drawable.Home, Icon(0));
        }
    }
}

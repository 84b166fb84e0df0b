using System;
using System.IO;
using JalnoTo.Droid;
using JalnoTo.Models;
using JalnoTo.Services;
using JalnoTo.Views.Pages;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace JalnoTo.Tests
{
    /// <summary>
    /// Starts the phone once for the "App" collection: the server stand-in (TestServer), a private
    /// HOME whose Documents folder is the app's private folder, then the app itself, launched
    /// through MainActivity as stubs/Device does. Tests that change the process environment belong
    /// to this collection, so they never run in parallel.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public AppFixture()
        {
            TestServer.EnsureStarted();
            Home = Directory.CreateTempSubdirectory("jalnoto-home-").FullName;
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            Start();
        }

        /// <summary>Launches the app as the phone's launcher does, a new activity each time.</summary>
        public void Start()
        {
            Activity = new MainActivity();
            Activity.Launch();
            Android.Phone.Pump();
        }

        public string Home { get; }

        public MainActivity Activity { get; private set; }

        /// <summary>The user opens the app and selects a tab: the app starts with the current
        /// session stored as a login leaves it (with none, the user enters as a guest on the login
        /// page), then the tab is selected. Returns the tab's page.</summary>
        public Page OpenTab(int index)
        {
            var database = new DralelorDatabase();
            database.RemoveUser();
            var loggedIn = UserModel.Instance.IsLogin;
            if (loggedIn) database.SaveUser(UserModel.Instance.User);
            UserModel.Instance.CloseSession();
            Start();
            var tabs = (IndexPage)((NavigationPage)Application.Current.MainPage).RootPage;
            UserActions.Wait(() => !tabs.IsBusy, "the stored session's check");
            if (!loggedIn) UserActions.Press(Properties.Resources.LoginEnterAsGuest);
            tabs.CurrentPage = tabs.Children[index];
            Android.Phone.Pump();
            return tabs.CurrentPage;
        }

        /// <summary>Puts the page on the phone's screen as the app's only page.</summary>
        public void Show(Page page) => Activity.SetPage(page);

        /// <summary>A session for the account, as a login leaves it (token kept, logged in).</summary>
        public void LogIn(string email, string password)
        {
            var token = JsonConvert.DeserializeObject<Token>(new UserService().Login(email, password).Result);
            UserModel.Instance.CloseSession();
            UserModel.Instance.User.AccessToken = token.AccessToken;
            UserModel.Instance.UserName = email;
            UserModel.Instance.IsLogin = true;
        }

        public void Dispose()
        {
            Application.ClearCurrent();
            Directory.Delete(Home, true);
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}

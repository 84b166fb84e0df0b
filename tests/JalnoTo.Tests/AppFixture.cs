using System;
using System.IO;
using Android.OS;
using JalnoTo.Models;
using JalnoTo.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace JalnoTo.Tests
{
    /// <summary>
    /// Starts the phone once for the "App" collection: the server stand-in (TestServer), a private
    /// HOME whose Documents folder is the app's private folder, then an activity launched the way
    /// MainActivity starts (Forms.Init with the activity). Tests that change the process environment belong to this collection, so they
    /// never run in parallel. (Issue 11 starts it through MainActivity itself.)
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public AppFixture()
        {
            TestServer.EnsureStarted();
            Home = Directory.CreateTempSubdirectory("jalnoto-home-").FullName;
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            Activity = new StartActivity();
            Activity.Launch();
        }

        public string Home { get; }

        public AndroidActivity Activity { get; }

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

        sealed class StartActivity : AndroidActivity
        {
            protected override void OnCreate(Bundle bundle)
            {
                base.OnCreate(bundle);
                Forms.Init(this, bundle);
            }
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Facebook;
using JalnoTo.Helpers;
using JalnoTo.Models;
using JalnoTo.Services;
using JalnoTo.Services.Geolocation;
using JalnoTo.Services.Social;
using JalnoTo.ViewModels;
using Xamarin.Forms;
using Xunit;
using Status = JalnoTo.Helpers.SocialEnums.FacebookMessageStatus;

namespace JalnoTo.Tests
{
    /// <summary>
    /// The Android services, reached as the shared code reaches them, on the stand-in phone.
    /// </summary>
    [Collection("App")]
    public class DroidServicesTests
    {
        const string Location = "JALNOTO_DEVICE_LOCATION";
        const string FacebookAccount = "JALNOTO_FACEBOOK_ACCOUNT";

        readonly AppFixture _app;

        public DroidServicesTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void DatabaseFileIsInThePrivateFolderAndKeepsTheUserForTheNextStart()
        {
            UserModel.Instance.CloseSession();
            var app = new App();
            app.SaveToken("token-1");
            app.SaveUserName("ana@example.com");
            Assert.True(File.Exists(Path.Combine(_app.Home, "Documents", "MasterDB.db3")));

            UserModel.Instance.CloseSession();
            new App().LoadProfile();
            Assert.True(UserModel.Instance.IsLogin);
            Assert.Equal(("ana@example.com", "token-1"), (UserModel.Instance.UserName, UserModel.Instance.User.AccessToken));
            app.Database.RemoveUser();
            UserModel.Instance.CloseSession();
        }

        [Fact]
        public async Task MapOpensAGeoIntentWithTheLatitudeFirst()
        {
            await DependencyService.Get<IMapService>().OpenGeolocalitation(2.17, 41.38, "Race");

            var intent = Phone.Intents.Last();
            Assert.Equal(Intent.ActionView, intent.Action);
            Assert.Equal("geo:0,0?q=41.38,2.17(Race)", intent.Data.ToString());
        }

        [Fact]
        public void ShareOffersTheTextInAChooserAndRateOpensTheStorePage()
        {
            var share = DependencyService.Get<IOtherShareService>();

            share.OtherShare("My result", "Ran 10 km", "http://race/7");
            var chooser = Phone.Intents.Last();
            var send = (Intent)chooser.GetParcelableExtra(Intent.ExtraIntent);
            Assert.Equal(Intent.ActionChooser, chooser.Action);
            Assert.Equal((Intent.ActionSend, "text/plain"), (send.Action, send.Type));
            Assert.Equal("My result", send.GetStringExtra(Intent.ExtraSubject));
            Assert.Equal("Ran 10 km http://race/7", send.GetStringExtra(Intent.ExtraText));

            share.RateApp();
            Assert.Equal("market://details?id=com.quatadex.runedia", Phone.Intents.Last().Data.ToString());
        }

        [Fact]
        public async Task GeolocatorGivesTheDevicePosition()
        {
            Environment.SetEnvironmentVariable(Location, "41.38,2.17");
            try
            {
                var geolocator = DependencyService.Get<IGeolocatorService>(DependencyFetchTarget.NewInstance);
                Assert.True(geolocator.IsGeolocationAvailable);
                Assert.True(geolocator.IsGeolocationEnabled);

                var request = geolocator.GetPositionAsync();
                Phone.Pump();
                var position = await request;
                geolocator.CancelLocaltion();

                Assert.Equal((41.38, 2.17), (position.Latitude, position.Longitude));
            }
            finally
            {
                Environment.SetEnvironmentVariable(Location, null);
            }
        }

        [Fact]
        public void GeolocatorWithNoProviderReportsNoneAndItsRequestCanBeCancelled()
        {
            Environment.SetEnvironmentVariable(Location, null);
            var geolocator = DependencyService.Get<IGeolocatorService>(DependencyFetchTarget.NewInstance);
            geolocator.CancelLocaltion();

            Assert.False(geolocator.IsGeolocationAvailable);
            Assert.False(geolocator.IsGeolocationEnabled);
            var request = geolocator.GetPositionAsync();
            Phone.Pump();
            Assert.False(request.IsCompleted);
            geolocator.CancelLocaltion();
            Assert.True(request.IsCanceled);
        }

        [Fact]
        public void FacebookSignsInReadsTheAccountAndPosts()
        {
            Environment.SetEnvironmentVariable(FacebookAccount, "1001;Ana Runner;ana@example.com");
            try
            {
                var session = SignIn(out var changed);
                Assert.Equal(1, changed);
                Assert.False(string.IsNullOrEmpty(session.FacebookToken));

                Assert.Equal(Status.GetInfoSuccesfull, UserInfo());
                Assert.Equal(("1001", "Ana Runner", "ana@example.com"), (session.FacebookID, session.UserName, session.Email));

                var race = new RaceDetailViewModel();
                race.PostOnFacebook("http://race/7", "I run it");
                Assert.True(Phone.PumpUntil(() => !race.IsBusy));
                Assert.Equal(("me/feed", "I run it"), (FacebookClient.Posts.Last().Path, FacebookClient.Posts.Last().Parameters["message"]));
            }
            finally
            {
                Environment.SetEnvironmentVariable(FacebookAccount, null);
            }
        }

        [Fact]
        public void FacebookSignInCancelledLeavesAnEmptyTokenAndNoAccount()
        {
            Environment.SetEnvironmentVariable(FacebookAccount, null);

            var session = SignIn(out var changed);

            Assert.Equal(1, changed);
            Assert.Equal("", session.FacebookToken);
            Assert.Equal(Status.Error, UserInfo());
        }

        static UserModel SignIn(out int changed)
        {
            var session = UserModel.Instance;
            session.CloseSession();
            var count = 0;
            ChangedEventHandler told = (s, e) => count++;
            session.FacebookChanged += told;

            DependencyService.Get<IFacebookApiServices>().LoginFacebook();
            Assert.StartsWith("https://m.facebook.com/dialog/oauth/", Phone.Intents.Last().Data.ToString());
            Phone.Pump();

            session.FacebookChanged -= told;
            changed = count;
            return session;
        }

        // Waits for the reply as the login page does.
        Status? UserInfo()
        {
            Status? status = null;
            MessagingCenter.Subscribe<IFacebookApiServices, Status>(this, "GetFacebookUserInfo", (s, args) => status = args);
            DependencyService.Get<IFacebookApiServices>().GetUserInfo();
            Phone.PumpUntil(() => status != null);
            MessagingCenter.Unsubscribe<IFacebookApiServices, Status>(this, "GetFacebookUserInfo");
            return status;
        }
    }
}

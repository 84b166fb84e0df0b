using System;
using System.IO;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace JalnoTo.Tests
{
    /// <summary>
    /// Starts the phone once for the "App" collection: a private HOME whose Documents folder is the
    /// app's private folder, then an activity launched the way MainActivity starts (Forms.Init with
    /// the activity). Tests that change the process environment belong to this collection, so they
    /// never run in parallel. (Issue 11 starts it through MainActivity itself.)
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public AppFixture()
        {
            Home = Directory.CreateTempSubdirectory("jalnoto-home-").FullName;
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            Activity = new StartActivity();
            Activity.Launch();
        }

        public string Home { get; }

        public AndroidActivity Activity { get; }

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

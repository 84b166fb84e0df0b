/*
 * Portrait-only Android activity that initializes Xamarin.Forms, creates the shared App and shows
 * its login page.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using JalnoTo.Models;
using Xamarin.Auth;

namespace JalnoTo.Droid
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AndroidActivity
    {
        private App _app;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Forms.Init has to run before App builds any Forms page.
            Forms.Init(this, bundle);

            _app = new App();

            SetPage(_app.GetLoginPage());
        }
    }
}

/*
 * Opens Android's share chooser with a plain-text message and opens an app-store page through a
 * market URI. Both methods launch from Xamarin.Forms.Forms.Context cast to an Activity.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using JalnoTo.Droid.Social;
using JalnoTo.Services.Social;
using System;
using Xamarin.Forms;
[assembly: Dependency(typeof(OtherShareService))]

namespace JalnoTo.Droid.Social
{
    public class OtherShareService : IOtherShareService
    {
        /// <summary>
        /// Request code for StartActivityForResult, which the activity receives back when the store
        /// screen returns.
        /// </summary>
        static int RATE_APP_REQUEST = 1;

        public void OtherShare(string title,string details,string url)
        {
            Context context = Xamarin.Forms.Forms.Context;
            var activity = context as Activity;
            var sendIntent = new Intent();
            sendIntent.SetAction(Intent.ActionSend);
            sendIntent.SetType ("text/plain");  
            // Joins details and url with one space, so "Try this" and "x" give "Try this x".
            var message = details + " "+url;
            sendIntent.PutExtra(Intent.ExtraTitle, title);
            sendIntent.PutExtra(Intent.ExtraSubject, title);
            sendIntent.PutExtra(Intent.ExtraText, message);

            // The chooser lets the user pick which installed app receives the text.
            activity.StartActivity(Intent.CreateChooser(sendIntent, "Share via"));
        }

        public void RateApp()
        {
            Context context = Xamarin.Forms.Forms.Context;
            var activity = context as Activity;
            var sendIntent = new Intent();
            sendIntent.SetAction(Intent.ActionView);
            sendIntent.SetData(Android.Net.Uri.Parse("market://details?id=com.quatadex.runedia"));
            activity.StartActivityForResult(sendIntent, RATE_APP_REQUEST);
            }
    }
}

/*
 * Signs the user in to Facebook through a Xamarin.Auth OAuth2 screen, then posts to the user's
 * feed and reads their profile through the Facebook SDK. The sign-in stores the access token on
 * the shared UserModel singleton. PostOnFacebook and GetUserInfo each build a client from that
 * stored token, so they only work after a sign-in has completed. Both report results
 * asynchronously through MessagingCenter as FacebookMessageStatus values, under "messagePublished"
 * and "GetFacebookUserInfo". Their callers return before any result arrives.
 */
using JalnoTo.Helpers;
using JalnoTo.Droid.Social;
using JalnoTo.Models;
using JalnoTo.Services.Social;
using System;
using System.Collections.Generic;
using Xamarin.Auth;
using Android.Content;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using JalnoTo.Services;
using Xamarin.Forms;
using Facebook;
using FacebookAccountPropierties = JalnoTo.Helpers.SocialEnums.FacebookAccountPropierties;
using FacebookMessageStatus = JalnoTo.Helpers.SocialEnums.FacebookMessageStatus;
using FacebookPropertiesProfile = JalnoTo.Helpers.SocialEnums.FacebookPropertiesProfile;
[assembly: Dependency(typeof(FacebookApiServices))]

namespace JalnoTo.Droid.Social
{
    public class FacebookApiServices : IFacebookApiServices
    {
        const string appId = "YOUR_FACEBOOK_APP_ID";
        const string scope = "user_about_me,read_stream,email,publish_stream";

        /// <summary>
        /// Holds the account from the most recent successful sign-in.
        /// </summary>
        Account account;
        FacebookClient fb;

        public void LoginFacebook()
        {
            Context context = Xamarin.Forms.Forms.Context;
            var activity = context as Activity;
            var auth = new OAuth2Authenticator(
           clientId: appId,
           scope: scope,
           authorizeUrl: new Uri("https://m.facebook.com/dialog/oauth/"),
           redirectUrl: new Uri("http://www.facebook.com/connect/login_success.html"));

            auth.Error += (object sender, AuthenticatorErrorEventArgs args) =>
            {
              
            };
            // Fires after the login screen closes. When the user is not authenticated, the token
            // is cleared, so later calls build a client with no usable token.
            auth.Completed += (sender, eventArgs) =>
            {
                if (eventArgs.IsAuthenticated)
                {
                    account = eventArgs.Account;
                    // The enum member's ToString gives its name, which is used as the key into the
                    // account's property dictionary.
                    UserModel.Instance.FacebookToken = account.Properties[FacebookAccountPropierties.access_token.ToString()];
                }
                else{
                    UserModel.Instance.FacebookToken = "";
                }
            };
            // GetUI returns an Intent for the login screen. The token is set later by the
            // Completed handler, not by the time this call returns.
            activity.StartActivity(auth.GetUI(context));
        }

        public void PostOnFacebook(string RedirectUrl,string data)
        { 
                try
                {
                    // A new client is built for each post from whatever token UserModel holds at
                    // that moment.
                    fb = new FacebookClient(UserModel.Instance.FacebookToken);
                    // Sends the message text and link as the fields of a feed post. The
                    // continuation runs when the request finishes.
                    fb.PostTaskAsync("me/feed", new
                    {
                        message = data,
                        link =RedirectUrl
                    }).ContinueWith(t =>
                    {
                        // Success reports PostCompleted. A fault whose first inner exception is a
                        // FacebookApiException reports InsufficientPermissions, any other fault Error.
                        if (!t.IsFaulted)
                        {
                            MessagingCenter.Send<IFacebookApiServices, FacebookMessageStatus>(this, "messagePublished", FacebookMessageStatus.PostCompleted);
                        }
                        else if (t.Exception.InnerExceptions[0] is FacebookApiException)
                        {
                            MessagingCenter.Send<IFacebookApiServices, FacebookMessageStatus>(this, "messagePublished", FacebookMessageStatus.InsufficientPermissions);
                        }
                        else
                        {
                            MessagingCenter.Send<IFacebookApiServices, FacebookMessageStatus>(this, "messagePublished", FacebookMessageStatus.Error);
                        }
                    });
                }
                catch (Exception)
                {
                    MessagingCenter.Send<IFacebookApiServices, FacebookMessageStatus>(this, "messagePublished", FacebookMessageStatus.Error);
                }
        }

        public void GetUserInfo()
        {
            
            // A fresh client on each call, built from the token stored by the sign-in.
            var MyFb = new FacebookClient(UserModel.Instance.FacebookToken);

            // Listeners of "GetFacebookUserInfo" receive Error when the call faults or returns a
            // result without the e-mail (its permission not granted).
            MyFb.GetTaskAsync("me").ContinueWith(t =>
            {
                if (!t.IsFaulted)
                {
                    UserModel userModel = UserModel.Instance;
                    // The SDK's JSON result is read as a string-keyed dictionary of profile
                    // fields.
                    IDictionary<string, object> result = (IDictionary<string, object>)t.Result;

                    if (result.ContainsKey(FacebookPropertiesProfile.email.ToString()))
                    {
                        // Once the email key is present, id and name are read without checking for
                        // them.
                        userModel.FacebookID = (string)result[FacebookPropertiesProfile.id.ToString()];

                        // The Facebook name fills the user's name only when none is set, so an
                        // existing name is kept.
                        if (String.IsNullOrEmpty(userModel.User.Name))
                            userModel.User.Name = (string)result[FacebookPropertiesProfile.name.ToString()];

                        // GetInfoSuccesfull is sent only when the e-mail was empty and gets filled
                        // here. If an e-mail was already set, no message goes out.
                        if (String.IsNullOrEmpty(userModel.Email))
                        {
                            userModel.Email = (string)result[FacebookPropertiesProfile.email.ToString()];

                            MessagingCenter.Send<IFacebookApiServices, FacebookMessageStatus>(this, "GetFacebookUserInfo", FacebookMessageStatus.GetInfoSuccesfull);
                        }

                    }
                    else
                        MessagingCenter.Send<IFacebookApiServices, FacebookMessageStatus>(this, "GetFacebookUserInfo", FacebookMessageStatus.Error);
                }
                else
                {
                    MessagingCenter.Send<IFacebookApiServices, FacebookMessageStatus>(this, "GetFacebookUserInfo", FacebookMessageStatus.Error);
                }
            });
        }
    }
}

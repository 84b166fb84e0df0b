/*
 * Renders the shared CustomBanner view on Android as a native ad banner. When the renderer first
 * gets an element, it builds a banner-sized AdView, starts loading an ad and installs the AdView
 * as the native control.
 */
using Android.Content;
using Android.Gms.Ads;
using Android.Views;
using JalnoTo.Helpers;
using JalnoTo.Droid.CustomRenders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
[assembly: ExportRenderer(typeof(CustomBanner), typeof(CustomBannerRenderer))]

namespace JalnoTo.Droid.CustomRenders
{
    public class CustomBannerRenderer : ViewRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            // OldElement is null on the first attachment, so the AdView is built once and later
            // element changes keep it.
            if(e.OldElement == null)
            {
                var banner = new AdView(this.Context);
                banner.AdSize = AdSize.Banner;
                banner.AdUnitId = "YOUR_AD_UNIT_ID";
                var requestbuilder = new AdRequest.Builder();
                banner.LoadAd(requestbuilder.Build());
                
                SetNativeControl(banner);
            }
        }
    }
}

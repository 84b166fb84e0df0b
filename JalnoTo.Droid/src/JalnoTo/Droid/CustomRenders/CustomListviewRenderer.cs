/*
 * Android renderer for CustomListView that makes sure a native list exists: after the base
 * renderer runs, it installs a plain Android ListView only if no control was created.
 */
using Android.Content;
using Android.Widget;
using JalnoTo.Helpers;
using JalnoTo.Droid.CustomRenders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
[assembly: ExportRenderer(typeof(CustomListView), typeof(CustomListviewRenderer))]

namespace JalnoTo.Droid.CustomRenders
{
    public class CustomListviewRenderer : ListViewRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);
            var listView = Control;
            // When the base renderer already set Control, that control is kept unchanged.
            if (listView == null)
            {
                listView = new Android.Widget.ListView(Context);
                SetNativeControl(listView);
            }          
        }
    }
}

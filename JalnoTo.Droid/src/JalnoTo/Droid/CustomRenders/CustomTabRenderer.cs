/*
 * Replaces the tab labels of IndexPage on Android with drawable icons, and switches the last two
 * icons between notification and settings images based on a count received over MessagingCenter.
 * Two parallel arrays hold the normal and the selected icon for each tab index. SetCurrentIcon
 * gives every action-bar tab its normal icon, then overwrites the selected tab's icon with its
 * "on" image. The icons are reapplied on each draw, element property change, window visibility
 * change and notification message, so redrawn tabs get them back.
 */
using System.ComponentModel;
using Android.App;
using Android.Graphics;
using Android.Views;
using JalnoTo.Droid.CustomRenders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using JalnoTo;
using Forms = Xamarin.Forms;
using JalnoTo.Views.Pages;
using JalnoTo.Models;



[assembly: ExportRenderer(typeof(IndexPage), typeof(CustomTabRenderer))]
namespace JalnoTo.Droid.CustomRenders
{
    public class CustomTabRenderer : Xamarin.Forms.Platform.Android.TabbedRenderer
    {
        Activity _activity;
        /// <summary>
        /// Indexed by tab position: tab i gets _icons[i], so the array needs at least as many
        /// entries as the action bar has tabs, six here.
        /// </summary>
        int[] _icons;
        /// <summary>
        /// Selected-state icons, indexed the same way as _icons.
        /// </summary>
        int[] _iconsOn;
        bool isFirstDesign = true;

        public CustomTabRenderer()
        {
            AddIcons();
            _activity = Context as Activity;
            // Each message sent by a UserModel under the Notifications key carries an int count
            // that rebuilds both arrays and reapplies them.
            MessagingCenter.Subscribe<UserModel, int>(this, MessageCenterEnum.Notifications.ToString(), NewNotifications);
        }

        private void NewNotifications(UserModel sender, int count)
        {
            // A positive count puts notification icons in the last two slots. Zero or a negative
            // count restores the settings icons.
            if (count > 0)
            {
                _icons = new int[]
                {
                    Resource.Drawable.Home,
                    Resource.Drawable.History,
                    Resource.Drawable.Shop,
                    Resource.Drawable.Box,
                    Resource.Drawable.Notification,
                    Resource.Drawable.Notification

                };
                _iconsOn = new int[]
                {
                    Resource.Drawable.HomeOn,
                    Resource.Drawable.HistoryOn,
                    Resource.Drawable.StoreOn,
                    Resource.Drawable.BoxOn,
                    Resource.Drawable.NotificationOn,
                    Resource.Drawable.NotificationOn
                };
            }
            else
            {
                _icons = new int[]
                {
                    Resource.Drawable.Home,
                    Resource.Drawable.History,
                    Resource.Drawable.Shop,
                    Resource.Drawable.Box,
                    Resource.Drawable.Settings,
                    Resource.Drawable.Settings

                };
                _iconsOn = new int[]
                {
                    Resource.Drawable.HomeOn,
                    Resource.Drawable.HistoryOn,
                    Resource.Drawable.StoreOn,
                    Resource.Drawable.BoxOn,
                    Resource.Drawable.SettingsOn,
                    Resource.Drawable.SettingsOn
                };
            }
            // Requires _activity, which the constructor assigns.
            SetCurrentIcon(_activity.ActionBar);
        }

        /// <summary>
        /// Starting icon set, identical to the one NewNotifications builds for a count of zero or
        /// less.
        /// </summary>
        void AddIcons()
        {
            _icons = new int[]
            {
                Resource.Drawable.Home,
                Resource.Drawable.History,
                Resource.Drawable.Shop,
                Resource.Drawable.Box,
                Resource.Drawable.Settings,
                Resource.Drawable.Settings

            };
            _iconsOn = new int[]
            {
                Resource.Drawable.HomeOn,
                Resource.Drawable.HistoryOn,
                Resource.Drawable.StoreOn,
                Resource.Drawable.BoxOn,
                Resource.Drawable.SettingsOn,
                Resource.Drawable.SettingsOn
            };
        }
        void SetCurrentIcon(ActionBar actionBar)
        {
            // A hidden action bar is left untouched.
            if (actionBar.IsShowing)
            {
                for (int i = 0; i < actionBar.TabCount; i++)
                {
                    ActionBar.Tab tab = actionBar.GetTabAt(i);
                    tab.SetIcon(_icons[i]);
                    // Clearing the text leaves each tab icon-only.
                    tab.SetText(string.Empty);
                }
                // SelectedNavigationIndex is -1 when nothing is selected, which would be out of
                // range for _iconsOn. With tab 2 selected, tab 2 gets StoreOn and every other tab
                // keeps its normal icon.
                if (actionBar.SelectedNavigationIndex >= 0)
                    actionBar.SelectedTab.SetIcon(_iconsOn[actionBar.SelectedNavigationIndex]);

            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            var actionbar = _activity.ActionBar;
            // Skipped while the activity has no action bar or the tabs are not added yet.
            if (actionbar != null && actionbar.TabCount > 0)
            {
                SetCurrentIcon(actionbar);
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // OnDraw, OnWindowVisibilityChanged and NewNotifications all read _activity, assigned
            // in the constructor and again here.
            _activity = Context as Activity;
            var actionbar = _activity.ActionBar;
            if (actionbar != null && actionbar.TabCount > 0)
            {
                SetCurrentIcon(actionbar);
            }
        }
        protected override void OnWindowVisibilityChanged(ViewStates visibility)
        {
            base.OnWindowVisibilityChanged(visibility);
            // Reapplies the icons each time the window's visibility changes, whether it is shown
            // or hidden.
            var actionbar = _activity.ActionBar;
            if (actionbar != null && actionbar.TabCount > 0)
            {
                SetCurrentIcon(actionbar);
            }
        }
    }
}

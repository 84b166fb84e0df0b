/*
 * Shows the terms of use in a WebView with Accept and Cancel buttons. The user's choice is written
 * to AcceptConditions on the RegisterViewModel the caller passed in, and the page is then popped.
 * Because the caller's own view model instance is used, the caller can read the flag once this
 * page closes.
 */
using JalnoTo.Helpers;
using JalnoTo.Helpers.Styles;
using JalnoTo.Properties;
using JalnoTo.ViewModels;
using Xamarin.Forms;
using Font = Xamarin.Forms.Font;

namespace JalnoTo.Views.Pages.Login
{
    public class ConditionsPage : ContentPage
    {
        #region Controls

        private JalnoTo.Helpers.Styles.Title _title;

        private Button acceptConditionsButton;
        private Button declineConditionsButton;

        #endregion

        #region Fields

        /// <summary>
        /// The caller-supplied view model, also set as BindingContext; this page writes only its
        /// AcceptConditions property.
        /// </summary>
        private RegisterViewModel ViewModel;

        #endregion

        #region Constructor

        public ConditionsPage(RegisterViewModel viewModel)
        {
            // With the navigation bar hidden, the on-screen buttons are the page's own way out,
            // and each of them sets AcceptConditions before popping.
            NavigationPage.SetHasNavigationBar(this, false);
            ViewModel = viewModel;
            BindingContext = viewModel;
            LoadControl();
            // SetEvents must follow LoadControl, because the button fields it subscribes to are
            // null until LoadControl assigns them.
            SetEvents();
        }



        #endregion

        private void LoadControl()
        {
            _title = new JalnoTo.Helpers.Styles.Title(JalnoTo.Properties.Resources.RegisterTermsOfUse)
            {
                Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold),
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };

            var titleStackLayout = new StackLayout
            {
                Children =
                {
                    _title,
                },
                Padding = new Thickness(0, 15, 0, 0)
            };


            // FillAndExpand in both directions lets the web content take the space left between
            // the title and the button row.
            var webView = new WebView()
            {
                Source = "http://www.terms.example/legal/",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            var webViewStackLayout = new StackLayout
            {
                Children =
                {
                    webView
                },
                VerticalOptions = LayoutOptions.FillAndExpand
            };


            var acceptConditions = new ButtonResaltado(JalnoTo.Properties.Resources.Accept);
            // The inner Button of each wrapper is kept in a field so SetEvents can attach Clicked
            // handlers to it.
            acceptConditionsButton = acceptConditions.botonButton;

            var declineConditions = new ButtonNoResaltado(JalnoTo.Properties.Resources.Cancel);
            declineConditionsButton = declineConditions.botonButton;

            var buttonsStackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    acceptConditions,
                    declineConditions,
                },
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0, 0, 0, 5)
            };

            var content = new StackLayout
            {
                Children =
                {
                    titleStackLayout,
                    webViewStackLayout,
                    buttonsStackLayout
                },
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };


            Content = content;
        }

        private void SetEvents()
        {
            acceptConditionsButton.Clicked += (sender, args) =>
            {
                // Accepting sets the flag to true and declining sets it to false, so a later visit
                // overwrites an earlier choice; both then pop the page.
                ViewModel.AcceptConditions = true;
                Navigation.PopAsync();
            };

            declineConditionsButton.Clicked += (sender, args) =>
            {
                ViewModel.AcceptConditions = false;
                Navigation.PopAsync();
            };
        }
    }
}

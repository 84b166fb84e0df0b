/*
 * Shows the terms of use in two modes. Built with a registration view model, it hides the
 * navigation bar and lets the user accept or decline, writing the answer to that shared view model
 * before popping back. Built without one, it is read-only: the bar shows on the first two
 * platforms and the answer buttons are hidden.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalnoTo.ViewModels;

namespace JalnoTo.Xamls.Pages.Login
{
    public partial class ConditionsPageView
    {
        /// <summary>
        /// Set only by the constructor that takes a view model.
        /// </summary>
        private readonly RegisterViewModel viewModel;

        public ConditionsPageView(RegisterViewModel vm)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            viewModel = vm;
            BindingContext = viewModel;
            InitializeComponent();
        }
        public ConditionsPageView()
        {
            NavigationPage.SetHasNavigationBar(this, Device.OnPlatform(true, true, false));
            // A view model of its own only gives the terms address to the WebView.
            BindingContext = new RegisterViewModel();
            InitializeComponent();
            ButtonsStackLayout.IsVisible = false;
        }
        private void Button_OnClickedAcceptConditions(object sender, EventArgs e)
        {
            viewModel.AcceptConditions = true;
            Navigation.PopAsync();
        }

        private void Button_OnClickedDeclineConditions(object sender, EventArgs e)
        {
            viewModel.AcceptConditions = false;
            Navigation.PopAsync();
        }
    }
}

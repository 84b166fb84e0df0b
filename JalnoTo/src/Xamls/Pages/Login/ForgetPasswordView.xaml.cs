/*
 * Code-behind for a page that takes an email address and asks its view model to send a
 * password-recovery email. On success it shows an alert, flags the shared user as recovering,
 * saves the profile through a new App instance and opens the recovery page modally. On failure it
 * shows the error panel instead.
 */
using JalnoTo.ViewModels;
using JalnoTo.Xamls.Pages.Login;
using System;
using JalnoTo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalnoTo.Xamls.Pages.Login
{
    public partial class ForgetPasswordView : ContentPage
    {
        private readonly ForgetPasswordViewModel viewModel;

        public ForgetPasswordView()
        {
            InitializeComponent();

            viewModel = new ForgetPasswordViewModel();

            BindingContext = viewModel;
        }

        private void CancelButton_OnClicked(object sender, EventArgs e)
        {
            GoToLogin();
        }

        private void GoToLogin()
        {
            Navigation.PopModalAsync();
        }

        private void SendPasswordButton_OnClicked(object sender, EventArgs e)
        {
            SendForgetPasswordEmail();
        }

        private async void SendForgetPasswordEmail()
        {
            // Hide any earlier error first so a stale message does not stay visible after a retry.
            ErrorMessageStackLayout.IsVisible = false;
            // Only a non-empty email field triggers a send; a null or empty field shows the
            // all-fields message instead.
            if (!string.IsNullOrEmpty(EmailEntry.Text))
            {
                await viewModel.SendEmail();
                // The view model reports failure through ShowError and ErrorMessage rather than a
                // return value, so both are read after the await.
                if (viewModel.ShowError)
                {
                    MostrarError(viewModel.ErrorMessage);
                    return;
                }

                await DisplayAlert(Properties.Resources.SendPassword, Properties.Resources.SendPasswordMessage, Properties.Resources.Ok);

                // The flag is set before SaveProfile so that the saved profile records the
                // recovery state.
                UserModel.Instance.User.RecoveringPassword = true;

                var app = new App();
                app.SaveProfile();

                ToolbarItems.Clear();
                Navigation.PushModalAsync(new RecoveryPasswordView());

            }
            else
            {
                MostrarError(Properties.Resources.AllFields);
            }
        }

        private void MostrarError(string error)
        {
            ErrorMessageLabel.Text = error;
            ErrorMessageStackLayout.IsVisible = true;
        }
    }
}

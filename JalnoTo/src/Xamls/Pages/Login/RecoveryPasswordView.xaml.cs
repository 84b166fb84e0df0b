/*
 * Code-behind for a two-step recovery page: step 1 sends a recovery email and step 2 changes the
 * password, with the current step kept in the view model through ChangePageStep. Cancelling or
 * going back clears the shared user's recovering flag and removes the stored user. A successful
 * password change or a cancel also closes the modal page.
 */
using JalnoTo.ViewModels;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalnoTo.Models;
using UserModel = JalnoTo.Models.UserModel;

namespace JalnoTo.Xamls.Pages.Login
{
    public partial class RecoveryPasswordView : ContentPage
    {
        private readonly RecoveryPasswordViewModel viewModel;

        public RecoveryPasswordView()
        {
            InitializeComponent();

            viewModel = new RecoveryPasswordViewModel();

            BindingContext = viewModel;
            InitializeComponent();
        }

        private async void ChangePasswordButton_OnClicked(object sender, EventArgs e)
        {
            // The page returns to login only when ModifyPassword reports success; otherwise it
            // stays on the current step.
            if (await viewModel.ModifyPassword())
            {
                BackToLogin();
            }
        }

        private void BackToLogin()
        {
            // Clears the flag set by the forgot-password page and removes the stored user before
            // the modal closes, so the recovery state does not carry over.
            UserModel.Instance.User.RecoveringPassword = false;
            viewModel.Database.RemoveUser();

            ToolbarItems.Clear();
            Navigation.PopModalAsync();
        }

        private void CancelChangePasswordButton_OnClicked(object sender, EventArgs e)
        {
            BackToLogin();
        }

        private void OnNextButtonTapped(object sender, EventArgs e)
        {
            SendForgetPasswordEmail();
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
            // The page moves to step 2 only when SendEmail returns true, and only after the user
            // dismisses the alert.
            if (await viewModel.SendEmail())
            {
                await DisplayAlert(Properties.Resources.SendPassword, Properties.Resources.SendPasswordMessage, Properties.Resources.Ok);
                ToolbarItems.Clear();
                NextStep();
            }
        }

        private void NextStep()
        {
            viewModel.ChangePageStep(2);
        }

        private void BeforeStep()
        {
            // Going back to step 1 also removes the recovery marker kept by the view model, and
            // then switches the step.
            viewModel.RemoveRecoveringPassword();
            viewModel.ChangePageStep(1);
        }

        private async void BeforeStepButtonTapped(object sender, EventArgs e)
        {
            UserModel.Instance.User.RecoveringPassword = false;
            viewModel.Database.RemoveUser();

            ToolbarItems.Clear();
            BeforeStep();
        }

        /// <summary>
        /// Moves straight to step 2 without sending an email.
        /// </summary>
        private void TapGestureNext(object sender, EventArgs e)
        {
            NextStep();
        }
    }
}

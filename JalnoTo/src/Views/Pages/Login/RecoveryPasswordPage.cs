/*
 * Builds a Xamarin.Forms page for resetting a password with an email, a temporary password and a
 * new password typed twice, each entry bound to the matching view model property. Saving checks
 * locally that all four fields are filled and that the two new passwords match, then awaits
 * ViewModel.ModifyPassword and goes back to the login root on success. Cancelling, through a
 * button or a Windows Phone toolbar item, clears the recovering flag, removes the stored user and
 * pops to the root page.
 */
using System;
using JalnoTo.Helpers.Styles;
using JalnoTo.Models;
using JalnoTo.Properties;
using JalnoTo.ViewModels;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace JalnoTo.Views.Pages.Login
{
    public class RecoveryPasswordPage : PageBase<RecoveryPasswordViewModel>
    {
        private Title _title;

        private Label _emailLabel;
        private Entry _emailEntry;

        private Label _temporalPasswordLabel;
        private Entry _temporalPassword;

        private Label _newPasswordLabel;
        private Entry _newPassword;

        private Entry _confirmNewPassword;
        private Label _confirmNewPasswordLabel;


        private Button _changePassword;
        private Button _backToLogin;

        public ActivityIndicator _progress;

        private Label _textEmpty;

        private StackLayout _errorMessageStack;

        /// <summary>
        /// Shared by all four field labels so they keep one text color.
        /// </summary>
        private Color _labelColor = Color.Black;

        /// <summary>
        /// LoadControls must run before SetEvents, because the buttons are still null until
        /// LoadControls creates them.
        /// </summary>
        public RecoveryPasswordPage()
        {
            BackgroundColor = Color.White;
            LoadControls();
            SetEvents();
        }

        private void SetEvents()
        {
            _changePassword.Clicked += ChangePassword;
            _backToLogin.Clicked += (sender, args) => BackToLogin();

        }

        /// <summary>
        /// Runs as an async void event handler. If any field is empty or the two new passwords
        /// differ, an error is shown and the view model is never called. If ModifyPassword returns
        /// false, the page stays open.
        /// </summary>
        private async void ChangePassword(object sender, EventArgs e)
        {
            // Hides any earlier error so a message from a previous attempt is not left on screen.
            _errorMessageStack.IsVisible = false;
            if (string.IsNullOrEmpty(_emailEntry.Text) || string.IsNullOrEmpty(_temporalPassword.Text) || string.IsNullOrEmpty(_newPassword.Text) || string.IsNullOrEmpty(_confirmNewPassword.Text))
            {
                MostrarError(Properties.Resources.AllFields);
                return;
            }
            // Plain string comparison, so it is case-sensitive: "abc" against "ABC" shows the
            // PassMatch error.
            if (_newPassword.Text != _confirmNewPassword.Text)
            {
                MostrarError(Properties.Resources.PassMatch);
                return;
            }
            // Relies on the Entry bindings having already copied the typed text into the view
            // model's Email and password properties.
            var result = await ViewModel.ModifyPassword();

            if (result)
            {
                BackToLogin();
            }


        }

        /// <summary>
        /// Shared by the cancel button, the toolbar item and a successful save. Clearing
        /// ToolbarItems removes the Windows Phone cancel item before leaving. PopToRootAsync is not
        /// awaited.
        /// </summary>
        private void BackToLogin()
        {
            UserModel.Instance.User.RecoveringPassword = false;
            ViewModel.Database.RemoveUser();
            ToolbarItems.Clear();
            Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Builds every control and the layout tree. LoadMessageErrorDisplays has to run before
        /// stackRegister is built, because _errorMessageStack is one of its children.
        /// </summary>
        private void LoadControls()
        {
            _progress = new ActivityIndicator { IsEnabled = true };
            // Visibility and spinning both follow IsBusy, so the indicator shows only while the
            // view model reports work in progress.
            _progress.SetBinding(IsVisibleProperty, nameof(ViewModel.IsBusy));
            _progress.SetBinding(Xamarin.Forms.ActivityIndicator.IsRunningProperty, nameof(ViewModel.IsBusy));


            _title = new Title(Properties.Resources.ForgetPassword) { Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold), HorizontalOptions = LayoutOptions.Start };


            LoadMessageErrorDisplays();

            _emailLabel = new Label() { Text = Properties.Resources.Email + Properties.Resources.Asterisk, TextColor = _labelColor };
            _emailEntry = new Entry() { Placeholder = Properties.Resources.Email, HorizontalOptions = LayoutOptions.Fill };
            _emailEntry.SetBinding(Entry.TextProperty, nameof(ViewModel.Email));

            _temporalPasswordLabel = new Label() { Text = Properties.Resources.TemporaryPassword + Properties.Resources.Asterisk, TextColor = _labelColor };
            _temporalPassword = new Entry() { Placeholder = Properties.Resources.TemporaryPassword, HorizontalOptions = LayoutOptions.Fill, IsPassword = true };
            _temporalPassword.SetBinding(Entry.TextProperty, nameof(ViewModel.TemporaryPassword));

            _newPasswordLabel = new Label() { Text = Properties.Resources.NewPassword + Properties.Resources.Asterisk, TextColor = _labelColor };
            _newPassword = new Entry() { Placeholder = Properties.Resources.NewPassword, HorizontalOptions = LayoutOptions.Fill, IsPassword = true };
            _newPassword.SetBinding(Entry.TextProperty, nameof(ViewModel.NewPassword));

            // The confirm label and placeholder reuse the NewPassword resource text.
            _confirmNewPasswordLabel = new Label() { Text = Properties.Resources.NewPassword + Properties.Resources.Asterisk, TextColor = _labelColor };
            _confirmNewPassword = new Entry() { Placeholder = Properties.Resources.NewPassword, HorizontalOptions = LayoutOptions.Fill, IsPassword = true };
            _confirmNewPassword.SetBinding(Entry.TextProperty, nameof(ViewModel.ConfirmNewPassword));

            // The wrapper is what goes into the layout, while its inner botonButton is the control
            // that receives the Clicked handler.
            var botonAceptarRecuperarClave = new ButtonResaltado(Properties.Resources.Save);
            _changePassword = botonAceptarRecuperarClave.botonButton;

            var backToLoginPasswordStackLayout = new ButtonNoResaltado(Properties.Resources.Cancel);
            _backToLogin = backToLoginPasswordStackLayout.botonButton;

            // Starts with only the save button. Where the cancel control goes is decided per
            // platform below.
            var buttonsStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { botonAceptarRecuperarClave },
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0, 0, 0, 10)
            };

            // The top padding comes from Device.OnPlatform(15, 0, 0), which gives 15 on iOS and 0
            // on Android and Windows Phone.
            var stackRegister = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    _title,
                    _progress,
                    _errorMessageStack,
                    _emailLabel,
                    _emailEntry,
                    _temporalPasswordLabel,
                    _temporalPassword,
                    _newPasswordLabel,
                    _newPassword,
                    _confirmNewPasswordLabel,
                    _confirmNewPassword,
                    buttonsStackLayout
                },
                Padding = new Thickness(15, Device.OnPlatform(15, 0, 0), 15, 0),
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 15
            };

            // On Windows Phone the cancel action becomes a toolbar item and the save button is
            // centered. On every other platform the cancel button sits next to save.
            Device.OnPlatform(WinPhone: () =>
            {
                buttonsStackLayout.HorizontalOptions = LayoutOptions.Center;
                var cancel = new ToolbarItem(Properties.Resources.Cancel, "Resources/atras.png", BackToLogin);
                ToolbarItems.Add(cancel);
            }, Default: () =>
            {
                buttonsStackLayout.Children.Add(backToLoginPasswordStackLayout);
            });



            Content = stackRegister;
        }

        /// <summary>
        /// The error label's text is bound to ErrorMessage and its container's visibility to
        /// ShowError, so the view model can show its own errors. The Red color set afterwards
        /// replaces the Black from the initializer.
        /// </summary>
        private void LoadMessageErrorDisplays()
        {
            _textEmpty = new Label() { TextColor = Color.Black, Text = ViewModel.ErrorMessage };
            _textEmpty.SetBinding(Label.TextProperty, nameof(ViewModel.ErrorMessage));
            _textEmpty.TextColor = Color.Red;
            _errorMessageStack = new StackLayout { Children = { _textEmpty }, HorizontalOptions = LayoutOptions.CenterAndExpand, IsVisible = false };
            _errorMessageStack.SetBinding(IsVisibleProperty, nameof(ViewModel.ShowError));
        }

        /// <summary>
        /// Sets the text and visibility directly. This is how local validation failures are shown
        /// without going through the view model.
        /// </summary>
        private void MostrarError(string error)
        {
            _textEmpty.Text = error;
            _errorMessageStack.IsVisible = true;
        }
    }
}

/*
 * Lets a user request a password email. The entry's text is bound to the view model's Email, and
 * Send first checks that it is non-empty. It then awaits ViewModel.SendEmail and, unless ShowError
 * is set, shows a confirmation, flags the current user as recovering a password, saves the profile
 * and pushes RecoveryPasswordView modally. A red error line above the field follows the view
 * model's ErrorMessage and ShowError bindings, and MostrarError sets it directly for an empty
 * field. Leaving the page goes through PopModalAsync.
 */
using JalnoTo.Helpers;
using JalnoTo.Helpers.Styles;
using JalnoTo.Models;
using JalnoTo.ViewModels;
using JalnoTo.Views.Pages;
using JalnoTo.Views.Pages.Login;
using JalnoTo.Xamls.Pages.Login;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Font = Xamarin.Forms.Font;
using TableSection = Xamarin.Forms.TableSection;

namespace JalnoTo.Views.Pages.Login
{
    public class ForgetPassword : PageBase<ForgetPasswordViewModel>
    {
        #region Controls

        private JalnoTo.Helpers.Styles.Title _title;

        private Label _emailLabel;
        private Entry _emailEntry;
        private Button _sendEmailButton;

        private Button _backToLogin;

        private Label _textEmpty;
        private StackLayout _errorMessageStack;

        #endregion

        #region Constructor

        /// <summary>
        /// LoadControls creates the buttons that SetEvents subscribes to, so this order is
        /// required.
        /// </summary>
        public ForgetPassword()
        {
            BackgroundColor = Color.White;
            LoadControls();
            SetEvents();
        }

        #endregion

        #region Methods

        private void LoadControls()
        {
            _title = new JalnoTo.Helpers.Styles.Title(JalnoTo.Properties.Resources.ForgetPassword)
            {
                Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold),
                HorizontalOptions = LayoutOptions.Start
            };

            // _errorMessageStack must exist before the content StackLayout below lists it as a
            // child.
            LoadMessageErrorDisplays(); // Solo tendrá el problema de que existan campos vacíos. El mensaje especificará esto.

            _emailLabel = new Label()
            {
                Text = JalnoTo.Properties.Resources.Email,
                TextColor = Color.Black,
            };

            _emailEntry = new Entry()
            {
                Placeholder = JalnoTo.Properties.Resources.Email,
                HorizontalOptions = LayoutOptions.Fill
            };

            // Entry.Text binds two-way by default, so typing updates Email on the page's
            // BindingContext.
            _emailEntry.SetBinding(Entry.TextProperty, "Email");

            var sendPassword = new ButtonResaltado(JalnoTo.Properties.Resources.SendPassword);
            _sendEmailButton = sendPassword.botonButton;

            var backToLogin = new ButtonNoResaltado(JalnoTo.Properties.Resources.Cancel);
            _backToLogin = backToLogin.botonButton;
            // Only the send button is added here; the platform branch below decides whether the
            // back button joins the row.
            var buttonsStackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    sendPassword,
                }
            };

            var content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    _title,
                    _errorMessageStack,
                    _emailLabel,
                    _emailEntry,
                    buttonsStackLayout,
                },
                Padding = new Thickness(15, 0, 15, 0),
                Spacing = 15
            };

            // Device.OnPlatform runs the default action when the current platform's own action is
            // null. iOS and Android therefore get backToLogin in the button row, while Windows
            // Phone gets a toolbar item calling GoToLogin and never shows that button.
            Device.OnPlatform(
                null, //iOS
                null, //Android
                () => //Windows Phone
                {
                    //Icono Atrás Navigation Bar Tipo IOS - Esquina Superior Derecha
                    ToolbarItems.Add(new ToolbarItem(JalnoTo.Properties.Resources.Cancel, "Resources/atras.png", GoToLogin));
                }, () =>
                {
                    //Button Atrás - Esquina Inferior Derecha
                    buttonsStackLayout.Children.Add(backToLogin);
                });

            Content = content;
        }

        private void SetEvents()
        {
            _sendEmailButton.Clicked += (sender, e) =>
            {
                SendForgetPasswordEmail();
            };

            _backToLogin.Clicked += (sender, e) =>
            {
                GoToLogin();
            };
        }

        private async void SendForgetPasswordEmail()
        {
            // The previous error is hidden before each attempt, so an old message does not stay
            // visible during a new try.
            _errorMessageStack.IsVisible = false;

            // The check reads the entry directly; null or empty text skips the request and shows
            // the AllFields message through MostrarError.
            if (!string.IsNullOrEmpty(_emailEntry.Text))
            {
                // The alert and the navigation below follow only a send that succeeded; a
                // failure shows the view model's error.
                await ViewModel.SendEmail();
                if (ViewModel.ShowError)
                    return;

                //Mostramos el mensaje de que se le ha enviado el Email.
                DisplayAlert(JalnoTo.Properties.Resources.SendPassword,
                             JalnoTo.Properties.Resources.SendPasswordMessage,
                             JalnoTo.Properties.Resources.Ok);

                // activar flag de solicitud de cambio de clave
                UserModel.Instance.User.RecoveringPassword = true;
                // SaveProfile is called on a newly created App instance, after RecoveringPassword
                // has been set on the UserModel.Instance user.
                var app = new App();
                app.SaveProfile();

                // limpiar botones del menu
                ToolbarItems.Clear();

                // montar pagina modal de solicitud de cambio de contraseña
                Navigation.PushModalAsync(new RecoveryPasswordView());
            }
            else
            {
                MostrarError(JalnoTo.Properties.Resources.AllFields);
            }
        }

        /// <summary>
        /// Used by both the back button and the Windows Phone toolbar item; it pops a modal page,
        /// not a page on the navigation stack.
        /// </summary>
        private void GoToLogin()
        {
            Navigation.PopModalAsync();
        }

        private void LoadMessageErrorDisplays()
        {
            // The text is read from ErrorMessage once here, then the binding below keeps it in
            // step with the view model.
            _textEmpty = new Label()
            {
                TextColor = Color.Black,
                Text = ViewModel.ErrorMessage
            };

            _textEmpty.SetBinding(Label.TextProperty, "ErrorMessage");

            // This red replaces the black given in the initializer.
            _textEmpty.TextColor = Color.Red;

            // cargamos nuestro StackLayout con el label TextEmpty
            _errorMessageStack = new StackLayout()
            {
                Children =
                {
                    _textEmpty,
                },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false
            };

            // Recibimos el mensaje de error y actualizamos el label de error con el mensaje que ha recibido
            _errorMessageStack.SetBinding(IsVisibleProperty, "ShowError");
        }

        /// <summary>
        /// Used for the empty-field case, which never reaches the view model, so the label text and
        /// visibility are set directly instead of through ErrorMessage and ShowError.
        /// </summary>
        private void MostrarError(string error)
        {
            _textEmpty.Text = error;

            _errorMessageStack.IsVisible = true;
        }
        #endregion
    }
}

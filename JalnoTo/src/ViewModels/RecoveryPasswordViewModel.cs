/*
 * Drives a two-step password recovery screen. Step one takes an address in EmailToSend and asks
 * the user service to issue a temporary password and mail it. On success the user's
 * RecoveringPassword flag is set and the profile saved, so a later instance of this view model
 * opens directly on step two. Step two collects the address, the temporary password and the new
 * password twice, checks them locally, then calls ResetPassword; on success the flag is cleared
 * and the stored user is removed from the local database. Both operations share IsBusy, so only
 * one request runs at a time.
 */
namespace JalnoTo.ViewModels
{
    using JalnoTo.Properties;
    using JalnoTo.Services;
    using System;
    using System.Threading.Tasks;
    using Dralelor.Core.Interfaces;
    using JalnoTo.Models;
    using Xamarin.Forms;

    public class RecoveryPasswordViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared global service instance. The constructor sets the current user's access token on
        /// it before any request, so both SendEmail and ModifyPassword use that token.
        /// </summary>
        private readonly IUserService _restServiceUser;

        /// <summary>
        /// Used only to save the profile after the recovery mail is sent.
        /// </summary>
        public App app;

        /// <summary>
        /// Local store whose stored user is removed once the password has been reset.
        /// </summary>
        public DralelorDatabase Database;

        private string _email;

        private string _temporaryPassword;

        private string _newPassword;

        private string _confirmNewPassword;

        private string _stepText;

        private bool _recoveryPasswordVisibilty;

        private bool _forgotPasswordVisibilty;

        private string _emailToSend;

        /// <summary>
        /// Label texts for the required fields, each made of the resource text followed by the
        /// asterisk resource.
        /// </summary>
        private string _emailAsterisk = Resources.Email + Resources.Asterisk;

        private string _tmpPassAsterisk = Resources.TemporaryPassword + Resources.Asterisk;

        private string _newPassAsterisk = Resources.NewPassword + Resources.Asterisk;

        private string _repeatNewPassword = Resources.PutRepeatPassword + Resources.Asterisk;

        private string _title = Resources.ForgetPassword;

        /// <summary>
        /// Requires UserModel.Instance.User to be set, since its token and RecoveringPassword flag
        /// are read here. A false flag opens step one (send the mail); true opens step two (enter
        /// the temporary password).
        /// </summary>
        public RecoveryPasswordViewModel()
        {
            this.app = new App();
            this.Title = Resources.ForgetPassword;
            this.Database = new DralelorDatabase();
            this._restServiceUser = DependencyService.Get<IUserService>(DependencyFetchTarget.GlobalInstance);
            this._restServiceUser.SetToken(UserModel.Instance.User.AccessToken);

            if (!UserModel.Instance.User.RecoveringPassword)
            {
                this.ChangePageStep(1);
            }
            else
            {
                this.ChangePageStep(2);
            }
        }

        public string EmailAsterisk
        {
            get
            {
                return this._emailAsterisk;
            }

            set
            {
                this._emailAsterisk = value;
                this.OnPropertyChanged("EmailAsterisk");
            }
        }

        public string TmpPassAsterisk
        {
            get
            {
                return this._tmpPassAsterisk;
            }

            set
            {
                this._tmpPassAsterisk = value;
                this.OnPropertyChanged("TmpPassAsterisk");
            }
        }

        public string NewPassAsterisk
        {
            get
            {
                return this._newPassAsterisk;
            }

            set
            {
                this._newPassAsterisk = value;
                this.OnPropertyChanged("NewPassAsterisk");
            }
        }

        public string RepeatNewPassword
        {
            get
            {
                return this._repeatNewPassword;
            }

            set
            {
                this._repeatNewPassword = value;
                this.OnPropertyChanged("RepeatNewPassword");
            }
        }

        public string Email
        {
            get
            {
                return this._email;
            }

            set
            {
                this._email = value;
                this.OnPropertyChanged("Email");
            }
        }

        public string TemporaryPassword
        {
            get
            {
                return this._temporaryPassword;
            }

            set
            {
                this._temporaryPassword = value;
                this.OnPropertyChanged("TemporaryPassword");
            }
        }

        public string NewPassword
        {
            get
            {
                return this._newPassword;
            }

            set
            {
                this._newPassword = value;
                this.OnPropertyChanged("NewPassword");
            }
        }

        public string ConfirmNewPassword
        {
            get
            {
                return this._confirmNewPassword;
            }

            set
            {
                this._confirmNewPassword = value;
                this.OnPropertyChanged("ConfirmNewPassword");
            }
        }

        public string Title
        {
            get
            {
                return this._title;
            }

            set
            {
                this._title = value;
                // Raises the change under the base class's TitlePropertyName rather than a literal
                // string.
                this.OnPropertyChanged(TitlePropertyName);
            }
        }

        public string StepText
        {
            get
            {
                return this._stepText;
            }

            set
            {
                this._stepText = value;
                this.OnPropertyChanged("StepText");
            }
        }


        /// <summary>
        /// ChangePageStep sets this flag and ForgotPasswordVisibilty as opposites, so one form is
        /// shown at a time.
        /// </summary>
        public bool RecoveryPasswordVisibilty
        {
            get
            {
                return this._recoveryPasswordVisibilty;
            }

            set
            {
                this._recoveryPasswordVisibilty = value;
                this.OnPropertyChanged("RecoveryPasswordVisibilty");
            }
        }

        public bool ForgotPasswordVisibilty
        {
            get
            {
                return this._forgotPasswordVisibilty;
            }

            set
            {
                this._forgotPasswordVisibilty = value;
                this.OnPropertyChanged("ForgotPasswordVisibilty");
            }
        }



        /// <summary>
        /// Returns true only when the server accepted the reset. Every validation failure or
        /// exception passes a resource message to MostrarError and returns false.
        /// </summary>
        public async Task<bool> ModifyPassword()
        {
            this.EsconderError();
            var resultado = false;

            // A call made while another request runs returns false at once, so a double tap cannot
            // send two resets.
            if (this.IsBusy)
            {
                return resultado;
            }

            this.IsBusy = true;

            // Checks run in this order and stop at the first failure: any empty field, then a
            // mismatch, then the length. Each early return clears IsBusy; otherwise every later
            // attempt would be refused.
            if (string.IsNullOrEmpty(this.Email) || string.IsNullOrEmpty(this.TemporaryPassword) || string.IsNullOrEmpty(this.NewPassword) || string.IsNullOrEmpty(this.ConfirmNewPassword))
            {
                this.MostrarError(Resources.AllFields);
                this.IsBusy = false;
                return resultado;
            }

            if (this.NewPassword != this.ConfirmNewPassword)
            {
                this.MostrarError(Resources.PassMatch);
                this.IsBusy = false;
                return resultado;
            }

            // The minimum length is six characters. A five-character password such as 'abc12' is
            // rejected, while 'abc123' passes.
            if (this.NewPassword.Length < 6)
            {
                this.MostrarError(Resources.ShortPass);
                this.IsBusy = false;
                return resultado;
            }

            try
            {
                resultado = await this._restServiceUser.ResetPassword(this.Email, this.TemporaryPassword, this.NewPassword);
                if (!resultado)
                {
                    this.MostrarError(Resources.PasswordRecoveryError);
                }
                else
                {
                    // Clears the recovering flag so the next screen starts at step one again, and
                    // removes the stored user.
                    this.RemoveRecoveringPassword();
                }
            }
            catch (Exception)
            {
                // Any exception from the service is reported with the NoData message and counts as
                // a failure.
                this.MostrarError(Resources.NoData);
                resultado = false;
            }
            finally
            {
                this.IsBusy = false;
            }

            this.IsBusy = false;
            return resultado;
        }

        public string EmailToSend
        {
            get
            {
                return this._emailToSend;
            }

            set
            {
                this._emailToSend = value;
                this.OnPropertyChanged("EmailToSend");
            }
        }

        /// <summary>
        /// A new Command is built on each read of this property. It runs SendEmail and discards its
        /// result.
        /// </summary>
        public Command SendEmailCommand
        {
            get
            {
                return new Command(
                    async () =>
                    {
                        await this.SendEmail();
                    });
            }
        }

        /// <summary>
        /// Returns true only when the forgot-password mail was sent. It does not switch the page
        /// step itself.
        /// </summary>
        public async Task<bool> SendEmail()
        {
            this.EsconderError();
            var resultado = false;

            if (this.IsBusy)
            {
                return resultado;
            }

            this.IsBusy = true;

            try
            {
                if (!string.IsNullOrEmpty(this.EmailToSend))
                {
                    // The temporary password is changed first, and a throw here skips the mail and
                    // lands in the catch. Only the mail call's result decides success.
                    await this._restServiceUser.ChangeTempPass(this.EmailToSend);
                    resultado = await this._restServiceUser.SendEmailForgetPassword(this.EmailToSend);
                    if (resultado)
                    {
                        // Persisting the flag through SaveProfile makes a later construction open
                        // at step two.
                        UserModel.Instance.User.RecoveringPassword = true;
                        this.app.SaveProfile();
                    }
                    else
                    {
                        this.MostrarError(Resources.Error);
                    }
                }
                else
                {
                    this.MostrarError(Resources.AllFields);
                }
            }
            catch (Exception)
            {
                this.MostrarError(Resources.NoData);
            }
            finally
            {
                this.IsBusy = false;
            }

            this.IsBusy = false;
            return resultado;
        }

        /// <summary>
        /// Any step other than 1 selects the second form, so 0 or 3 behave like 2. It calls
        /// EsconderError first, as the other public operations do.
        /// </summary>
        public async Task ChangePageStep(int step)
        {
            this.EsconderError();
            if (step == 1)
            {
                this.StepText = Resources.ForgotPasswordSubTitle12;
                this.RecoveryPasswordVisibilty = false;
                this.ForgotPasswordVisibilty = true;
            }
            else
            {
                this.StepText = Resources.ForgotPasswordSubTitle22;
                this.RecoveryPasswordVisibilty = true;
                this.ForgotPasswordVisibilty = false;
            }
        }

        public async Task RemoveRecoveringPassword()
        {
            UserModel.Instance.User.RecoveringPassword = false;
            this.Database.RemoveUser();
        }
    }
}

using System;
using Dralelor.Core.Interfaces;
using JalnoTo.Properties;
using JalnoTo.Services;
using Xamarin.Forms;

namespace JalnoTo.ViewModels
{
    public class ForgetPasswordViewModel : BaseViewModel
    {
        private readonly IUserService _restUserService;

        private string _email;
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        public ForgetPasswordViewModel()
        {
            _restUserService = new UserService();
        }


        public Command SendEmailCommand
        {
            get
            {
                return new Command(async () => await SendEmail());
            }
        }

        /// <summary>
        /// Returns at once while a request is running, so repeated taps send nothing extra.
        /// </summary>
        private async System.Threading.Tasks.Task SendEmail()
        {
            EsconderError();
            if (IsBusy) return;

            IsBusy = true;
            try
            {
                // The temporary password is set first; if this throws, the e-mail is not sent and
                // the user sees the no-data message.
                await _restUserService.ChangeTempPass(_email);
                // The result is not checked, so only an exception counts as failure.
                var result = await _restUserService.SendEmailForgetPassword(_email);
            }
            catch (Exception)
            {
                MostrarError(Resources.NoData);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}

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
        /// Returns at once while a request is running, so repeated taps send nothing extra. A
        /// failure shows the no-data message (ShowError).
        /// </summary>
        public async System.Threading.Tasks.Task SendEmail()
        {
            EsconderError();
            if (IsBusy) return;

            IsBusy = true;
            try
            {
                // The temporary password is set first; if this throws, the e-mail is not sent and
                // the user sees the no-data message.
                await _restUserService.ChangeTempPass(_email);
                // A send the server refused counts as failure, as an exception does.
                var result = await _restUserService.SendEmailForgetPassword(_email);
                if (!result)
                    MostrarError(Resources.NoData);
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

/*
 * Drives the detail screen for a friend-request notification: accepting, rejecting, or marking it
 * read through IUserService. Callers must set Notification before calling accept or reject, since
 * both use its Id. All three actions share IsBusy, so only one runs at a time; a call made while
 * busy returns false or does nothing. Failures are reported through MostrarError with the NoData
 * resource instead of being thrown.
 */
using System;
using System.Threading.Tasks;
using Dralelor.Core.Interfaces;
using JalnoTo.Models;
using Xamarin.Forms;

namespace JalnoTo.ViewModels
{
    public class NotificationsDetailViewModel : BaseViewModel
    {
        private IUserService _restUserService;

        public NotificationsModel Notification { get; set; }

        public NotificationsDetailViewModel()
        {
            _restUserService = DependencyService.Get<IUserService>();
            // Accept and reject rely on this token set at construction; only
            // MarkNotificationAsReaded sets it again for each call.
            SetToken();
        }

        /// <summary>
        /// Returns true only when the server removed the request; false when busy, refused or on
        /// failure.
        /// </summary>
        public async Task<bool> RejectFriendShip()
        {
            EsconderError();
            bool response = false;

            if (IsBusy)
                return response;

            IsBusy = true;
            try
            {
                // The server's boolean is returned as is; false also shows the error.
                response = await _restUserService.RemoveFriend(Notification.Id);
                if (!response)
                    MostrarError(Properties.Resources.NoData);
            }
            catch (Exception ex)
            {
                MostrarError(Properties.Resources.NoData);
                response = false;
            }
            finally
            {
                IsBusy = false;
            }
            IsBusy = false;
            return response;

        }

        public void SetToken()
        {
            _restUserService.SetToken(UserModel.Instance.User.AccessToken);
        }

        public async Task<bool> AcceptFriendShip()
        {
            EsconderError();
            bool response= false;
			
            if (IsBusy)
                return response;

            IsBusy = true;
            try
            {
                // Success is inferred only from the absence of an exception, since the call's
                // result is not examined.
                await _restUserService.AcceptFriend(Notification.Id);
                response = true;
            }
            catch (Exception ex)
            {
                MostrarError(Properties.Resources.NoData);
                response = false;
            }
            finally
            {
                IsBusy = false;
            }
            IsBusy = false;
            return response;
        }

        /// <summary>
        /// Being async void, this cannot be awaited by callers; it marks the notification passed
        /// in, which need not be the Notification property.
        /// </summary>
        public async void MarkNotificationAsReaded(NotificationsModel notification)
        {
            EsconderError();
			
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                SetToken();
                await _restUserService.ReadFriendNotification(notification.Id);
            }
            catch (Exception ex)
            {
                MostrarError(Properties.Resources.NoData);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}

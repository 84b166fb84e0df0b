/*
 * Loads the user's private messages from IUserService and sets them straight into the XAML list,
 * with the spinner and error label handled by hand. Each service call first sets the logged-in
 * user's access token. A tapped row opens PrivateMessageDetailPageView. The row's delete action
 * calls the service and then reloads the list, whether or not the delete succeeded.
 */
using System;
using System.Collections.Generic;
using Dralelor.Core.Interfaces;
using JalnoTo.Models;
using JalnoTo.Views.Pages;
using JalnoTo.Xamls.Pages.PrivateMessages;
using Xamarin.Forms;

namespace JalnoTo.Xamls.Pages.Menu
{
    /// <summary>
    /// The messages other runners sent me. A row opens the message, which marks it read and
    /// allows the reply; the row's delete action removes it.
    /// </summary>
    public partial class PrivateMessagesPageView : ContentPage, ILazyLoad
    {
        private readonly IUserService _userService;

        public PrivateMessagesPageView()
        {
            InitializeComponent();
            Title = Properties.Resources.PrivateMessageMainHeader;
            _userService = DependencyService.Get<IUserService>();
            // LoadData is async void, so the constructor returns before the messages arrive.
            LoadData();
        }

        public async void LoadData()
        {
            ErrorLabel.IsVisible = false;
            Progress.IsVisible = Progress.IsRunning = true;
            try
            {
                // The token comes from the current user on every call, so it follows whoever is
                // logged in at that moment.
                _userService.SetToken(UserModel.Instance.User.AccessToken);

                var messages = await _userService.GetPrivateMessages<List<PrivateMessage>>();
                // The list is assigned before the check below, so a null or empty result still
                // replaces the old rows.
                MessagesListView.ItemsSource = messages;

                // Both null and an empty list show the NoPrivateMessages text in the error label.
                if (messages == null || messages.Count == 0)
                {
                    ErrorLabel.Text = Properties.Resources.NoPrivateMessages;
                    ErrorLabel.IsVisible = true;
                }
            }
            catch (Exception)
            {
                // Any exception from the token or the request ends here and shows the NoData text.
                ErrorLabel.Text = Properties.Resources.NoData;
                ErrorLabel.IsVisible = true;
            }
            finally
            {
                // Running in finally, this hides the spinner after success, an empty result and
                // failure alike.
                Progress.IsVisible = Progress.IsRunning = false;
            }
        }

        private void OnMessageTapped(object sender, ItemTappedEventArgs e)
        {
            MessagesListView.SelectedItem = null;
            Navigation.PushAsync(new PrivateMessageDetailPageView((PrivateMessage)e.Item));
        }

        private async void OnDeleteClicked(object sender, EventArgs e)
        {
            // The delete item's BindingContext is the message of the row it was opened on.
            var message = (PrivateMessage)((MenuItem)sender).BindingContext;
            try
            {
                _userService.SetToken(UserModel.Instance.User.AccessToken);
                await _userService.DelPrivateMessage(message.Id);
            }
            catch (Exception)
            {
                // The list reloaded below shows what the server still holds.
            }
            // The reload runs after both success and failure, so the list matches the server
            // either way.
            LoadData();
        }
    }
}

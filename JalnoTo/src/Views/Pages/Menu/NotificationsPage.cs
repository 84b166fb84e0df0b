/*
 * Shows the friend requests sent to the user in a list bound to Notifications, with a spinner, an
 * error line and an empty notice, each shown or hidden by its own bound flag. The first page is
 * requested as the page is built. A tapped row opens NotificationsDetailPage, and the last row
 * coming into view asks for the next page. A DeleteNotificationOfList message from the detail page
 * removes that request from the view model. LoadControls must run before SetEvents, because the
 * handlers attach to the list it creates.
 */
using System.Linq;
using JalnoTo.Models;
using JalnoTo.ViewModels;
using JalnoTo.Views.Templates;
using Xamarin.Forms;

namespace JalnoTo.Views.Pages.Menu
{
    /// <summary>
    /// The friend requests sent to me, unread ones highlighted. A row opens the request, where it
    /// is accepted or rejected; the list then drops it.
    /// </summary>
    class NotificationsPage : PageBase<NotificationsViewModel>
    {
        /// <summary>
        /// The list is kept in a field because SetEvents needs it after LoadControls returns; the
        /// other controls are reached only through their bindings.
        /// </summary>
        ListView _notificationsListView;

        public NotificationsPage()
        {
            Title = Properties.Resources.Notifications;
            BackgroundColor = Color.White;
            Content = LoadControls();
            SetEvents();
            // The constructor does not wait for this load. Its results reach the list through the
            // "Notifications" binding, and IsBusy drives the spinner meanwhile.
            ViewModel.LoadData.Execute(null);
        }

        StackLayout LoadControls()
        {
            var progress = new ActivityIndicator { IsEnabled = true };
            progress.SetBinding(IsVisibleProperty, "IsBusy");
            progress.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            var errorLabel = new Label { TextColor = Color.Red, HorizontalOptions = LayoutOptions.CenterAndExpand };
            errorLabel.SetBinding(Label.TextProperty, "ErrorMessage");
            errorLabel.SetBinding(IsVisibleProperty, "ShowError");

            var emptyLabel = new Label
            {
                Text = Properties.Resources.NoNotifications,
                TextColor = Helpers.Styles.List.GrisOscuro,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            emptyLabel.SetBinding(IsVisibleProperty, "NoNotifications");

            _notificationsListView = new ListView
            {
                ItemTemplate = new DataTemplate(typeof(NotificationCell)),
                RowHeight = Helpers.Styles.TemplateDralelor.HeightRequestListView
            };
            _notificationsListView.SetBinding(ListView.ItemsSourceProperty, "Notifications");

            return new StackLayout
            {
                Children = { progress, errorLabel, emptyLabel, _notificationsListView }
            };
        }

        void SetEvents()
        {
            _notificationsListView.ItemTapped += (sender, e) =>
            {
                // Clearing the selection keeps the tapped row from staying highlighted after the
                // detail page opens.
                _notificationsListView.SelectedItem = null;
                // On Windows Phone the detail page is shown modally; on iOS and Android it goes
                // onto the navigation stack.
                Device.OnPlatform(
                    iOS: () => Navigation.PushAsync(new NotificationsDetailPage((NotificationsModel)e.Item)),
                    Android: () => Navigation.PushAsync(new NotificationsDetailPage((NotificationsModel)e.Item)),
                    WinPhone: () => Navigation.PushModalAsync(new NotificationsDetailPage((NotificationsModel)e.Item)));
            };

            _notificationsListView.ItemAppearing += (sender, args) =>
            {
                // The item is compared by reference with the current last element, so only the
                // newest last row triggers a request. For example, with 20 requests loaded, the
                // 20th appearing asks for more, while scrolling back over rows 1 to 19 asks for
                // nothing. No request is made once LoadMoreVisibility is false.
                if (ViewModel.LoadMoreVisibility && args.Item == ViewModel.Notifications.Last())
                    ViewModel.NextPage.Execute(null);
            };

            // An accepted or rejected request leaves the list.
            MessagingCenter.Subscribe<NotificationsDetailPage, NotificationsModel>(this, MessageCenterEnum.DeleteNotificationOfList.ToString(), (sender, notification) =>
            {
                // The subscription is typed on both sender and argument, so only a
                // NotificationsDetailPage sending a NotificationsModel reaches this handler.
                ViewModel.DeletePetition(notification);
            });
        }
    }
}

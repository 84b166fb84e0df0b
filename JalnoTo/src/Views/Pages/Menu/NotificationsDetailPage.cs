/*
 * Shows one notification in detail and, for friend requests, lets the user accept or reject it.
 * The constructor stores the notification on the view model and marks it read, then builds the
 * layout and wires the buttons. Busy and error state reach the screen through bindings on IsBusy,
 * ErrorMessage and ShowError. Accept and reject both await the view model. Only when it reports
 * success do they close the page and broadcast messages so other pages can drop the notification
 * or add the friend.
 */
using Xamarin.Forms;
using System;
using JalnoTo.ViewModels;
using JalnoTo.Helpers.Styles;
using JalnoTo.Models;
using Xamarin.Forms.Xaml;

namespace JalnoTo.Views.Pages.Menu {
    class NotificationsDetailPage:PageBase<NotificationsDetailViewModel> {
        #region "Variables"
        /// <summary>
        /// Accept and reject buttons. They are created in LoadControls and given Click handlers in
        /// SetEvents, so SetEvents must run after LoadControls.
        /// </summary>
        ButtonDralelor _aceptar;
        ButtonDralelor _rechazar;
        Image _mainImage;
        Label _name;
        Label _description;
        Label _date;
        ActivityIndicator _progress;
        Label _textEmpty;
        /// <summary>
        /// Holds the red error label. It is built by LoadMessageErrorDisplays before LoadControls
        /// adds it to the layout.
        /// </summary>
        StackLayout _errorMessageStack;
        #endregion
        public NotificationsDetailPage(NotificationsModel notification):base() {
            // Must run before LoadControls, which adds _errorMessageStack to the layout.
            LoadMessageErrorDisplays ();
            // Must be set before LoadControls, which reads the notification's type, name, picture,
            // description and date.
            this.ViewModel.Notification = notification;
            this.ViewModel.MarkNotificationAsReaded (notification);
            this.Content = new ScrollView { Content = LoadControls (), };
            SetEvents ();
            // With the Action overload, the third argument is the Windows Phone branch, so only
            // that platform gets a white background.
            Device.OnPlatform(()=>{},()=>{},() => 
                {
                    this.BackgroundColor = Color.White;
                });
        }
        #region "Ui controls"
        /// <summary>
        /// Loads the controls.
        /// </summary>
        /// <returns>The controls.</returns>
        public StackLayout LoadControls() {
			// Visibility and spinning both follow IsBusy, so the indicator shows only while the
			// view model is working.
			_progress = new ActivityIndicator {IsEnabled = true };
            _progress.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");
            _progress.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            // Friend notifications get the friendship-request title; every other type gets the
            // open-inscription title.
            if (ViewModel.Notification.Type == NotificationType.Friend)
            {
                Title = Properties.Resources.FriendShipPetition;
            }
            else
            {
                Title = Properties.Resources.NotifyOpenInscription;
            }
            var header = new TitleDralelor(Title);
			Device.OnPlatform(header.IsVisible=false,header.IsVisible = false,header.IsVisible = true);
            _name = new Label
            {
                Text = ViewModel.Notification.Name,
                TextColor = PrinotorBaseColors.Accent,
            };
            _mainImage = new Image {
                Source = ViewModel.Notification.Picture,
                HeightRequest = 150.0d,
            };
            _description = new Label {
                Text = ViewModel.Notification.Description,
                TextColor = PrinotorBaseColors.GrisClaro,
            };
            _date = new Label
            {
                Text = ViewModel.Notification.Date.ToString(),
                TextColor = PrinotorBaseColors.GrisClaro,
            };
            _aceptar = new ButtonDralelor(Properties.Resources.Accept);
            _rechazar = new ButtonDralelor(Properties.Resources.Reject);
            var nameAndDateStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = 
                {
                    _name,
                    _date,
                },
                 Padding = new Thickness(5, 10, 5, 10),
                 HorizontalOptions = LayoutOptions.FillAndExpand,
                 VerticalOptions = LayoutOptions.FillAndExpand,
            };
            var friendStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = 
                {
                    _mainImage,
                    nameAndDateStack,
                },
                 Padding = new Thickness(15, 5, 15, 5),
                 VerticalOptions = LayoutOptions.StartAndExpand,
            };
            var description = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = 
                {
                    _description,
                },
                Padding = new Thickness(15,5,15,5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            var buttonsStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(5, 5, 5, 5),
                Children = 
                {
                    _aceptar,
                    _rechazar,
                },
                 HorizontalOptions = LayoutOptions.FillAndExpand,
                 VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // The in-page buttons are only visible for friend requests.
            if (ViewModel.Notification.Type == NotificationType.Friend)
            {
                buttonsStack.IsVisible = true;
            }
            else
            {
                buttonsStack.IsVisible = false;
            }
            var DetailsContent = new StackLayout {
                VerticalOptions=LayoutOptions.FillAndExpand,
            };
            // The title header is added only on Windows Phone, at the top of the content.
            Device.OnPlatform(()=>{},()=>{},
                ()=>
                    {
                        DetailsContent.Children.Add(header);
                    }
            );
            DetailsContent.Children.Add(_progress);
            DetailsContent.Children.Add(friendStack);
            DetailsContent.Children.Add(_errorMessageStack);
            DetailsContent.Children.Add(description);
            // On iOS and Android the first two actions are null, so Xamarin.Forms runs the Default
            // action instead and adds the button stack. On Windows Phone the third action runs and
            // adds toolbar items instead, and only for friend requests.
            Device.OnPlatform(
                null,null,
                ()=>
                    {
                        if (ViewModel.Notification.Type == NotificationType.Friend)
                        {
                            ToolbarItem acceptToolbarItem = new ToolbarItem(Properties.Resources.Accept, "Resources/add.png", AcceptFriendShip);
                            ToolbarItem rejectToolbarItem = new ToolbarItem(Properties.Resources.Reject, "Resources/eliminar2.png", RejectFriendShip);
                            this.ToolbarItems.Add(acceptToolbarItem);
                            this.ToolbarItems.Add(rejectToolbarItem);
                        }
                    },
                ()=>{DetailsContent.Children.Add(buttonsStack);}
            );
            return DetailsContent;
        }
        /// <summary>
        /// Sets the events.
        /// </summary>
        private void SetEvents() {
            // Both buttons forward to the same methods that the Windows Phone toolbar items call.
            _aceptar.Clicked += (sender, args) => {
                AcceptFriendShip();
            };
            _rechazar.Clicked+=(sender, args)=>{
                RejectFriendShip();
            };
        }
        /// <summary>
        /// Rejecs the friend ship.
        /// </summary>
        async void RejectFriendShip() {
			// Nothing happens unless the view model returns true, so on failure the page stays
			// open for the error display to show.
			bool sent = await ViewModel.RejectFriendShip();
			if(sent)
			{
                // Windows Phone closes the page as a modal, while iOS and Android pop it from the
                // navigation stack.
                Device.OnPlatform(()=>{Navigation.PopAsync();},()=>{Navigation.PopAsync();},()=>{Navigation.PopModalAsync();} );
				// This is sent with the sender typed as NotificationsDetailPage, so only
				// subscribers registered for that sender type receive it.
				MessagingCenter.Send(this, ((MessageCenterEnum.DeleteNotificationOfList).ToString()), ViewModel.Notification);
			}
         }
        /// <summary>
        /// Accepts the friend ship.
        /// </summary>
        async void AcceptFriendShip() {
			// This follows the same success-only flow as RejectFriendShip, plus an extra
			// AddedFriend message.
			bool sent =await ViewModel.AcceptFriendShip();
			if (sent) {
                Device.OnPlatform(()=>{Navigation.PopAsync();},()=>{Navigation.PopAsync();},()=>{Navigation.PopModalAsync();} );
				MessagingCenter.Send (this, ((MessageCenterEnum.DeleteNotificationOfList).ToString ()), ViewModel.Notification);
				// Here the sender is cast to Page and the payload is the notification Id, so
				// subscribers must register with Page as the sender type to receive it.
				MessagingCenter.Send((Page)this,(MessageCenterEnum.AddedFriend).ToString(),ViewModel.Notification.Id);
			}
        }
		/// <summary>
		/// Loads the message error displays.
		/// </summary>
		void LoadMessageErrorDisplays(){
			_textEmpty = new Label {
				TextColor = Color.Black,
				Text = ViewModel.ErrorMessage,
			};
			// The binding replaces the Text set in the initializer with the bound ErrorMessage
			// value.
			_textEmpty.SetBinding(Label.TextProperty, "ErrorMessage");
			_textEmpty.TextColor = Color.Red;
			_errorMessageStack = new StackLayout {
				Children = 
				{
					_textEmpty,
				},
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				IsVisible = false,
			};
			// The stack starts hidden and then follows ShowError, so the error text appears only
			// when the view model sets that flag.
			_errorMessageStack.SetBinding (StackLayout.IsVisibleProperty, "ShowError");
		}
        #endregion
    }
}

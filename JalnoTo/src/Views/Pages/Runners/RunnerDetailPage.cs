/*
 * Shows a runner's profile with picture, name and paged race results, plus actions to follow or
 * unfollow the runner and to message them. The constructor stores the runner in the view model,
 * builds the layout in LoadControls and then wires handlers in SetEvents. The origin value passed
 * in decides whether the page offers UnFollow plus messaging or only Follow. Results load on first
 * appearance, and more pages are requested as the last row scrolls into view.
 */
using System;
using System.Linq;
using System.Runtime;
using JalnoTo.Helpers;
using JalnoTo.Helpers.Styles;
using JalnoTo.Models;
using JalnoTo.Properties;
using JalnoTo.Views.Templates;
using JalnoTo.Xamls.Pages.PrivateMessages;
using Xamarin.Forms;

namespace JalnoTo.Views.Pages.Runners
{
    public class RunnerDetailPage : PageBase<ViewModels.RunnerRacesViewModel>
    {
        public ListView RunnerListView;
        public ActivityIndicator Progress;
        public SearchBar RaceSearchBar;

        public Button friendGestion;
        public Image _profileImage;
        /// <summary>
        /// Origin of the runner; Selected.Friends means already followed, which picks the UnFollow
        /// label, shows messaging, and makes FriendsGestion remove rather than add.
        /// </summary>
        private Selected _origen;

        public ListView listView;
        private ButtonDralelor _sendMessageButton;
        private Label _textEmpty;
        private StackLayout _errorMessageStack;

        /// <summary>
        /// Order matters: _origen must be set before LoadControls reads it, and SetEvents must run
        /// after LoadControls because it subscribes to controls created there.
        /// </summary>
        public RunnerDetailPage(RunnerModel runner, Selected type)
        {
            Title = Properties.Resources.Runner;
              
            _origen = type;

            // Runner and IdRunner are assigned before SetProfileImage and LoadControls, which read
            // the view model's ProfilePicture and RunnerResults.
            this.ViewModel.Runner = runner;
            this.ViewModel.IdRunner = runner.Id;

            this.ViewModel.SetProfileImage();
            this.Content= LoadControls(runner);

            SetEvents();
        }

        private StackLayout LoadControls(RunnerModel runner)
        {
            Device.OnPlatform(
                WinPhone: () =>
                {
                    BackgroundColor = Color.White;
                }
                );

            var header1 = new TitleDralelor(Properties.Resources.Runner);
            var runnerName = new LabelCursaDetail(runner.Name);
            // Platform arguments are in iOS, Android, WinPhone order, so iOS gets a fixed 18-point
            // bold font and the others the medium named size in bold.
            runnerName.Label.Font = Device.OnPlatform(
                Font.SystemFontOfSize(18, FontAttributes.Bold),
                Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold),
                Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold));
            
            runnerName.VerticalOptions = LayoutOptions.Center;
            
            _profileImage = new Image() { Source = ViewModel.ProfilePicture, Aspect = Aspect.AspectFit, HeightRequest = 90 };
            // The initial Source only covers the first render; the binding keeps the image in step
            // with later ProfilePicture changes.
            _profileImage.SetBinding(Image.SourceProperty, "ProfilePicture");

            Progress = new ActivityIndicator()
            {
                IsEnabled = true,
            };

            // Both bindings follow IsBusy, so the indicator is shown and spinning only while the
            // view model is busy.
            Progress.SetBinding(IsVisibleProperty, "IsBusy");
            Progress.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            // Must run before the body layout is built, since _errorMessageStack is one of its
            // children.
            LoadMessageErrorDisplays();

            listView = new ListView()
            {
                ItemsSource = ViewModel.RunnerResults,
                ItemTemplate = new DataTemplate(typeof(ProfileResultsCell)),
                RowHeight = Device.OnPlatform(50, 80, 80)
            };

            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "RunnerResults");

            _sendMessageButton = new ButtonDralelor(Properties.Resources.PrivateMessageSendMessage);

            // A followed runner gets UnFollow and a visible send-message button; any other origin
            // gets Follow with messaging hidden.
            if (_origen == Selected.Friends)
            {
                friendGestion = new ButtonDralelor(Properties.Resources.UnFollow);
                _sendMessageButton.IsVisible = true;
            }
            else
            {
                friendGestion = new ButtonDralelor(Properties.Resources.Follow);
                _sendMessageButton.IsVisible = false;
            }
            friendGestion.IsVisible = true;

            StackLayout buttons= new StackLayout
            {
                Children =
                {
                    friendGestion,
                    _sendMessageButton
                }
            };

            var profile = new StackLayout
            {
                Children =
                {
                    _profileImage,
                    runnerName
                },
                Orientation =  StackOrientation.Horizontal,
                HeightRequest = 120,
                VerticalOptions =  LayoutOptions.Start,
                BackgroundColor =  PrinotorBaseColors.BlancoRoto,
                Padding = new Thickness(5, 5, 5, 5),
            };

            var body = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                   profile,
                   Progress,
                   _errorMessageStack,
                   listView
                }
            };
            
            // iOS and Android append the button stack under the list; WinPhone never adds it and
            // uses toolbar items that call the same FriendsGestion and SendMessage methods
            // instead.
            Device.OnPlatform(
                iOS: ()=>
                {
                    body.Children.Add(buttons);
                },
                Android: () =>
                {
                    body.Children.Add(buttons);
                },
                WinPhone: () =>
                {
                    ToolbarItem friendItem;

                    if (_origen == Selected.Friends)
                    {
                        friendItem = new ToolbarItem(Properties.Resources.UnFollow, "Resources/eliminar.png", ()=>FriendsGestion(), 0, 0);
                        var sendMessageItem = new ToolbarItem(Properties.Resources.PrivateMessageMainHeader, "Resources/sendEmail.png", () => SendMessage(), 0, 0);
                        ToolbarItems.Add(sendMessageItem);
                    }
                    else
                    {
                        friendItem = new ToolbarItem(Properties.Resources.Follow, "Resources/add.png", () => FriendsGestion(), 0, 0);
                    }

                    ToolbarItems.Add(friendItem);
                }
                );

            // Added last so the banner sits below the list and, where present, the buttons.
            body.Children.Add(new CustomBanner());
            
            return body;
            
        }

        

        private void SetEvents()
        {
            friendGestion.Clicked += (sender, e) =>
            {
                FriendsGestion();
            };

            _sendMessageButton.Clicked += (sender, e) =>
            {
                SendMessage();
            };

            listView.ItemTapped += (object sender, ItemTappedEventArgs e) =>
            {
                // Clearing the selection stops the row staying highlighted and lets the same row
                // be tapped again.
                listView.SelectedItem = null;
            };

            listView.ItemAppearing += (object sender, ItemVisibilityEventArgs args) =>
            {
                // More results are requested only when a full page came back: with 40 results, 40
                // % 20 is 0 and showing the 40th row calls NextPage; with 37 the last page was
                // partial, so nothing is requested.
                if (ViewModel.LoadMoreVisibility && (ViewModel.RunnerResults.Count % 20 == 0))
                {
                    var currentItem = (ResultModel)args.Item;
                    var lastItem = ViewModel.RunnerResults.Last();

                    // NextPage fires only for the last item in the collection, not for earlier
                    // rows appearing.
                    if (currentItem == lastItem)
                    {
                       ViewModel.NextPage.Execute(0);
                    }
                }
            };
        }

        private void SendMessage()
        {
            // The IsBusy check stops repeated taps from opening several message pages at once.
            if (!ViewModel.IsBusy)
            {
                ViewModel.IsBusy = true;

                PrivateMessage message = new PrivateMessage();
                // The runner's id, name and picture fill the sender fields, so the detail page
                // opens a conversation with this runner.
                message.Sender = ViewModel.Runner.Id;
                message.SenderName = ViewModel.Runner.Name;
                message.FotoSender = ViewModel.Runner.Picture;
                Device.OnPlatform(
                    Android: () =>
                    {
                        Navigation.PushAsync(new PrivateMessageDetailPageView(message));
                    },
                    iOS: () =>
                    {
                        Navigation.PushAsync(new PrivateMessageDetailPageView(message));
                    },
                    WinPhone: () =>
                    {
                       Navigation.PushModalAsync(new PrivateMessageDetailPageView(message));
                    }
                ); 
               
                // The push calls are not awaited, so IsBusy is cleared right after navigation
                // starts rather than when the page is shown.
                ViewModel.IsBusy = false;
            }
        }

        private void LoadMessageErrorDisplays()
        {
            _textEmpty = new Label
            {
                TextColor = Color.Black,
                Text = ViewModel.ErrorMessage
            };
            _textEmpty.SetBinding(Label.TextProperty, "ErrorMessage");
            _textEmpty.TextColor = Color.Red;

            _errorMessageStack = new StackLayout
            {
                Children =
                {
                    _textEmpty
                },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false
            };

            _errorMessageStack.SetBinding(IsVisibleProperty, "ShowError");
        }

        private async void FriendsGestion()
        {
            if (ViewModel != null)
            {
                // Nothing happens while the view model is busy or when no user is logged in.
                if (!ViewModel.IsBusy && Models.UserModel.Instance.IsLogin)
                {
                    if (_origen == Selected.Friends)
                    {
                        ViewModel.RemoveFriend();
                        // Subscribers to DeleteFriend receive the runner id so they can drop the
                        // runner from their own lists.
                        MessagingCenter.Send<Page,int>(this, MessageCenterEnum.DeleteFriend.ToString(), ViewModel.IdRunner);
                    }
                    else
                    {
                        ViewModel.AddFriend();
                    }

                    // After the change the page closes itself: it pops the navigation stack on
                    // Android and iOS and the modal stack on WinPhone.
                    Device.OnPlatform(
                    Android: () =>
                    {
                        Navigation.PopAsync();
                    },
                    iOS: () =>
                    {
                        Navigation.PopAsync();
                    },
                    WinPhone: () =>
                    {
                        Navigation.PopModalAsync();
                    }
                );
                   
                }
            }
        }

      
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Data is fetched only on the first suitable appearance; returning to the page with
            // results already present, during a load, or while logged out does not reload.
            if (ViewModel == null || ViewModel.IsBusy || ViewModel.RunnerResults.Count > 0 || !Models.UserModel.Instance.IsLogin)
            {
                return;
            }

            //Cargamos datos
            ViewModel.LoadData.Execute(0);
            
        }

    }
}

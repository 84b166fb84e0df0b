/*
 * Builds the runners tab: a two-tab strip above a search view and a friends view, both bound to
 * one RunnerViewModel, with SelectTab showing one view at a time. The search bar's text is bound
 * two-way to Name, so the search button and clearing the text both run LoadRunners with whatever
 * was typed. The search list asks for more rows as its last row appears. A tap on either list
 * opens RunnerDetailPage along with the tab it came from. DeleteFriend and AddedFriend messages
 * from other pages edit the friends list in place, and LoadData refetches friends only while that
 * tab is selected. The whole tab content is bound to IsLogued, so a guest sees only the
 * LoginRequired block.
 */
using System.Linq;
using JalnoTo.Helpers;
using JalnoTo.Helpers.Styles;
using JalnoTo.Models;
using JalnoTo.ViewModels;
using Xamarin.Forms;

namespace JalnoTo.Views.Pages.Runners
{
    /// <summary>
    /// Runners tab with two lists sharing one RunnerViewModel: the search of runners by name and
    /// my friends. Only one list is visible at a time; a row opens the runner's page.
    /// </summary>
    public class ResultsRunnersPage : PageBase<RunnerViewModel>, ILazyLoad
    {
        /// <summary>
        /// The tab on screen. Only SelectTab sets it, and LoadData reads it to decide whether the
        /// friends list is fetched again.
        /// </summary>
        Selected _selected;

        /// <summary>
        /// The two tab headers; SelectTab changes their text colour and icon, and SetEvents
        /// attaches their tap gestures.
        /// </summary>
        ImageAndLabel _runners;
        ImageAndLabel _friends;
        SearchBar _runnerSearchBar;

        /// <summary>
        /// ItemTapped and ItemAppearing handlers attach to these lists, so they are kept in fields.
        /// </summary>
        ListView _runnersListView;
        ListView _friendsListView;

        /// <summary>
        /// Both views sit side by side in the same StackLayout; SelectTab makes exactly one of them
        /// visible.
        /// </summary>
        StackLayout _runnersView;
        StackLayout _friendsView;

        public ResultsRunnersPage()
        {
            Title = Properties.Resources.Runners;
            BackgroundColor = Color.White;
            // The controls must exist before SetEvents attaches handlers to them.
            Content = LoadControls();
            SetEvents();
            // The subscriptions are made at construction, so friend changes made on pages opened
            // later reach this page's view model.
            FriendsMessages();

            // The view model loads the friends when it is created, so that list shows first.
            SelectTab(Selected.Friends);
        }

        StackLayout LoadControls()
        {
            // These first icons are replaced by the SelectTab call at the end of the constructor.
            _runners = new ImageAndLabel(Properties.Resources.Runners, "corredores_on.png");
            _friends = new ImageAndLabel(Properties.Resources.PrivacyFriends, "cuenta_normal.png");

            // Two equal star columns split the strip's width evenly between the two tabs.
            var tabGrid = new Grid
            {
                Padding = new Thickness(5, 10, 5, 10),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                BackgroundColor = PrinotorBaseColors.BlancoRoto
            };
            tabGrid.Children.Add(_runners, 0, 0);
            tabGrid.Children.Add(_friends, 1, 0);

            _runnerSearchBar = new SearchBar
            {
                Placeholder = Properties.Resources.Runner,
                CancelButtonColor = PrinotorBaseColors.Accent,
                BackgroundColor = PrinotorBaseColors.GrisSearchAndroid
            };
            // TwoWay, so the typed name is the one LoadRunners searches for.
            _runnerSearchBar.SetBinding(SearchBar.TextProperty, new Binding("Name", BindingMode.TwoWay));

            _runnersListView = new ListView
            {
                ItemTemplate = RunnerTemplate(),
                BackgroundColor = Color.White
            };
            _runnersListView.SetBinding(ListView.ItemsSourceProperty, "Runners");

            // Each view binds its own busy and error properties ("IsBusyUsers" here, "IsBusy" for
            // friends), so a running search does not show the friends spinner, and the reverse.
            _runnersView = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    _runnerSearchBar,
                    Progress("IsBusyUsers"),
                    ErrorLabel("RunnerErrorMessage", "RunnerShowError"),
                    _runnersListView
                }
            };

            _friendsListView = new ListView
            {
                ItemTemplate = RunnerTemplate(),
                BackgroundColor = Color.White
            };
            _friendsListView.SetBinding(ListView.ItemsSourceProperty, "Friends");

            _friendsView = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    Progress("IsBusy"),
                    ErrorLabel("FriendErrorMessage", "FriendShowError"),
                    _friendsListView
                }
            };

            // Spacing 0 keeps the header, the tab strip, the visible view and the banner flush
            // against each other.
            var tabContent = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new Header(Properties.Resources.Runners),
                    tabGrid,
                    _runnersView,
                    _friendsView,
                    new CustomBanner()
                }
            };
            // A guest sees the LoginRequired notice instead of the lists.
            tabContent.SetBinding(IsVisibleProperty, "IsLogued");

            return new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    tabContent,
                    new LoginRequired(Properties.Resources.Runners)
                }
            };
        }

        /// <summary>
        /// Each call builds a new template, so the two lists do not share one instance. Rows show
        /// the runner's Name, with City as the detail line.
        /// </summary>
        static DataTemplate RunnerTemplate()
        {
            var template = new DataTemplate(typeof(TextCell));
            template.SetBinding(TextCell.TextProperty, "Name");
            template.SetBinding(TextCell.DetailProperty, "City");
            return template;
        }

        /// <summary>
        /// Visibility and running are bound to the same flag, so the spinner is hidden exactly when
        /// it stops.
        /// </summary>
        static ActivityIndicator Progress(string busyProperty)
        {
            var progress = new ActivityIndicator { IsEnabled = true };
            progress.SetBinding(IsVisibleProperty, busyProperty);
            progress.SetBinding(ActivityIndicator.IsRunningProperty, busyProperty);
            return progress;
        }

        /// <summary>
        /// The text and the visibility come from separate properties, so the message can be set
        /// while the label stays hidden.
        /// </summary>
        static Label ErrorLabel(string messageProperty, string showProperty)
        {
            var label = new Label
            {
                TextColor = Color.Red,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            label.SetBinding(Label.TextProperty, messageProperty);
            label.SetBinding(IsVisibleProperty, showProperty);
            return label;
        }

        void SetEvents()
        {
            var runnersGesture = new TapGestureRecognizer();
            // The gesture sits on the whole ImageAndLabel, so tapping either the icon or the text
            // switches tabs.
            runnersGesture.Tapped += (s, e) => SelectTab(Selected.Runners);
            _runners.GestureRecognizers.Add(runnersGesture);

            var friendsGesture = new TapGestureRecognizer();
            friendsGesture.Tapped += (s, e) => SelectTab(Selected.Friends);
            _friends.GestureRecognizers.Add(friendsGesture);

            // No argument is passed; LoadRunners takes the name from Name, which the two-way
            // binding has already updated.
            _runnerSearchBar.SearchButtonPressed += (s, e) => ViewModel.LoadRunners.Execute(null);

            // Clearing the text empties the list as a search for no name does.
            _runnerSearchBar.TextChanged += (s, args) =>
            {
                // A change to empty from real text (old "ana", new "") runs the search again. A
                // change from null to empty, as when an empty Name is first bound, does not.
                if (args.NewTextValue == string.Empty && args.OldTextValue != null)
                    ViewModel.LoadRunners.Execute(null);
            };

            _runnersListView.ItemTapped += (s, e) =>
            {
                _runnersListView.SelectedItem = null;
                // The origin tells RunnerDetailPage which list the runner was opened from.
                OpenRunner((RunnerModel)e.Item, Selected.Runners);
            };

            _friendsListView.ItemTapped += (s, e) =>
            {
                _friendsListView.SelectedItem = null;
                OpenRunner((RunnerModel)e.Item, Selected.Friends);
            };

            // The next page of the search is asked for when its last row appears.
            _runnersListView.ItemAppearing += (s, args) =>
            {
                // This is a reference comparison with the current last runner, gated by
                // LoadMoreContacts. For example, with 20 results, only the 20th row appearing asks
                // for the next page. The friends list has no such handler and is not paged here.
                if (ViewModel.LoadMoreContacts && args.Item == ViewModel.Runners.Last())
                    ViewModel.NextPage.Execute(null);
            };
        }

        /// <summary>
        /// The friends list follows the runner pages (unfollow) and the notifications (an
        /// accepted friend request).
        /// </summary>
        void FriendsMessages()
        {
            // Both subscriptions accept any Page as sender, and the int is the runner's id that
            // the view model adds or removes.
            MessagingCenter.Subscribe<Page, int>(this, MessageCenterEnum.DeleteFriend.ToString(), (sender, id) =>
            {
                ViewModel.RemoveFriend(id);
            });
            MessagingCenter.Subscribe<Page, int>(this, MessageCenterEnum.AddedFriend.ToString(), (sender, id) =>
            {
                ViewModel.AddFriend(id);
            });
        }

        void OpenRunner(RunnerModel runner, Selected origin)
        {
            // On Windows Phone the runner page is shown modally; on iOS and Android it goes onto
            // the navigation stack.
            Device.OnPlatform(
                iOS: () => Navigation.PushAsync(new RunnerDetailPage(runner, origin)),
                Android: () => Navigation.PushAsync(new RunnerDetailPage(runner, origin)),
                WinPhone: () => Navigation.PushModalAsync(new RunnerDetailPage(runner, origin)));
        }

        void SelectTab(Selected selected)
        {
            _selected = selected;

            _runnersView.IsVisible = selected == Selected.Runners;
            _friendsView.IsVisible = selected == Selected.Friends;

            // The selected tab gets Accent text and its "_on" icon; the other gets DarkGrey text
            // and its "_normal" icon.
            _runners.Label.TextColor = selected == Selected.Runners ? PrinotorBaseColors.Accent : PrinotorBaseColors.DarkGrey;
            _friends.Label.TextColor = selected == Selected.Friends ? PrinotorBaseColors.Accent : PrinotorBaseColors.DarkGrey;
            _runners.Image.Source = selected == Selected.Runners ? "corredores_on.png" : "corredores_normal.png";
            _friends.Image.Source = selected == Selected.Friends ? "cuenta_on.png" : "cuenta_normal.png";
        }

        /// <summary>
        /// ILazyLoad entry point: the login may have changed since the page was built, and the
        /// friends list is fetched again.
        /// </summary>
        public void LoadData()
        {
            // No value is set here. Raising the two names makes their bindings read IsLogued and
            // IsGuest again, which switches between the lists and LoginRequired.
            ViewModel.OnPropertyChanged("IsLogued");
            ViewModel.OnPropertyChanged("IsGuest");

            // The search results are not reloaded; they stay as they were until the next search.
            if (_selected == Selected.Friends)
                ViewModel.LoadFriends.Execute(null);
        }
    }
}

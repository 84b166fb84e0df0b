/*
 * Builds a page with three tabs (schedule, recommended and nearby races). Its tab area is bound to
 * the view model's IsLogued flag, and a LoginRequired layout sits beneath it. MenuTab creates
 * every control and binds it to view-model properties. SetEvents then wires tab taps, row taps and
 * paging to the controls MenuTab stored in the fields, so it must run after MenuTab.
 * LoadData(Selected) shows one tab, restyles the headers and runs that tab's load command; tab
 * taps, the add/remove race messages and the public LoadData() all go through it. All three lists
 * share one cell template and open the same detail page, with a flag set only for schedule rows.
 */
using System.Linq;
using Xamarin.Forms;
using JalnoTo.Helpers;
using JalnoTo.Helpers.Styles;
using JalnoTo.Properties;
using JalnoTo.ViewModels;
using JalnoTo.Models;
using JalnoTo.Xamls.Pages.Calendar;
using JalnoTo.Views.Templates;

namespace JalnoTo.Views.Pages.Scheduler
{
	/// <summary>
	/// ViewModel must already exist when the constructor runs, because MenuTab and
	/// LoadMessageErrorDisplays read its collections and ErrorMessage.
	/// </summary>
	class SchedulerPage : PageBase<SchedulerViewModel>, ILazyLoad
	{
		/// <summary>
		/// Identifies a tab; LoadData(Selected) receives it and stores it in _selected so the
		/// public LoadData() can refresh the same tab later.
		/// </summary>
		private enum Selected
		{
			Schedule = 0,
			Recomended = 1,
			Near = 2
		}
		/// <summary>
		/// Each list ends up bound by name to its own view-model collection: RacesScheduler,
		/// RacesRecomended and RacesNear.
		/// </summary>
		private ListView _schedulerListView;
		private ListView _recomendedListView;
		private ListView _nearListView;
		/// <summary>
		/// Each indicator's visibility and spinning follow one busy flag: IsBusy, IsBusyRecommended
		/// or IsBusyNear.
		/// </summary>
		private ActivityIndicator _progresScheduler;
		private ActivityIndicator _progresRecommended;
		private ActivityIndicator _progresNear;
		/// <summary>
		/// All three start hidden in MenuTab, so the first LoadData(Selected) call takes the
		/// styling branch; after any call exactly one is visible.
		/// </summary>
		private StackLayout _schedulerView;
		private StackLayout _recommendedView;
		private StackLayout _nearView;
		private ImageAndLabel _schedule;
		private ImageAndLabel _recomended;
		private ImageAndLabel _near;
		/// <summary>
		/// Defaults to Schedule (0) until LoadData(Selected) assigns it inside a styling branch.
		/// </summary>
		private Selected _selected;
		private bool _loaded;
		//Messages
		private Label _schedulerErrorLabel;
		/// <summary>
		/// LoadData hides all three stacks and then shows the chosen tab's stack. Its label is also
		/// bound to a ShowError flag, so a message appears only when both are true.
		/// </summary>
		private StackLayout _schedulerErrorStackLayout;
		private Label _recommendedErrorLabel;
		private StackLayout _recomendedErrorStackLayout;
		private Label _nearErrorLabel;
		private StackLayout _nearErrorStackLayout;
		/// <summary>
		/// Bound to IsBusyNear, so it shows only while the nearby search is running.
		/// </summary>
		private Label _nearLocationLabel;
		/// <summary>
		/// Holds the three error stacks between the tab header grid and the tab contents.
		/// </summary>
		private StackLayout _errorMessageStack;

		public bool Load { get; set; }

		/// <summary>
		/// Order matters: MenuTab fills the fields, SetEvents attaches handlers to them, and only
		/// then can LoadData(Selected) touch the controls.
		/// </summary>
		public SchedulerPage()
		{
			Title = Properties.Resources.Scheduler;
			Content = MenuTab();
			SetEvents();
			// The subscriptions are made once here. Calling ReloadSchedule twice on the same
			// instance would register the handlers twice, and each message would then reload twice.
			ReloadSchedule();
			// Shows the schedule tab, styles its header and starts loading its races.
			LoadData(Selected.Schedule);
			// _loaded tells the public LoadData() to refresh the current tab instead of rebuilding
			// the whole Content and re-wiring every event; a page built without a login is rebuilt
			// once the user has logged in, so its bindings read the login again.
			_loaded = UserModel.Instance.IsLogin;
		}

		/// <summary>
		/// Handlers go on whichever controls the fields hold now, so after a rebuild of Content it
		/// must be called again for the new controls.
		/// </summary>
		private void SetEvents()
		{
			// Titulos
			var tapGestureRecognizerSchedule = new TapGestureRecognizer();
			tapGestureRecognizerSchedule.Tapped += (s, e) =>
			{
				LoadData(Selected.Schedule);
			};
			_schedule.GestureRecognizers.Add(tapGestureRecognizerSchedule);

			var tapGestureRecognizerRecomended = new TapGestureRecognizer();

			tapGestureRecognizerRecomended.Tapped += (s, e) =>
			{
				LoadData(Selected.Recomended);
			};
			_recomended.GestureRecognizers.Add(tapGestureRecognizerRecomended);

			var tapGestureRecognizerNear = new TapGestureRecognizer();

			tapGestureRecognizerNear.Tapped += (s, e) =>
			{
				LoadData(Selected.Near);
			};
			_near.GestureRecognizers.Add(tapGestureRecognizerNear);

			//List View Events
			_schedulerListView.ItemTapped += ListViewScheduleOnItemTapped;
			// Recommended and nearby rows share one handler; it clears the selection on both
			// lists, whichever one was tapped.
			_recomendedListView.ItemTapped += ListViewRecommendedOnItemTapped;
			_nearListView.ItemTapped += ListViewRecommendedOnItemTapped;

			var tapGestureRecognizerNearLocation = new TapGestureRecognizer();

			tapGestureRecognizerNearLocation.Tapped += (s, e) =>
			{
				ViewModel.CancelLocation();
			};
			_nearLocationLabel.GestureRecognizers.Add(tapGestureRecognizerNearLocation);

            // Requests the next nearby page when the last loaded row appears and the count is a
            // multiple of 20. For example, 40 races with the 40th appearing triggers a request,
            // while 35 races does not.
            _nearListView.ItemAppearing += (sender, args) =>
            {
                if (ViewModel.LoadMoreNear)
                {
                    if (ViewModel.RacesNear.Count() % 20 == 0)
                    {
                        var currentItem = (Models.RaceModel)args.Item;
                        var lastItem = ViewModel.RacesNear.Last();
                        // Compares the appearing item with the collection's last element; earlier
                        // rows appearing never trigger a load.
                        if (currentItem == lastItem)
                        {
                            ViewModel.LoadNearDataNextPage.Execute(0);
                        }
                    }
                }
            };


		}

		/// <summary>
		/// Tapping the tab that is already visible skips the restyling but still reruns its load
		/// command and resets the error stacks.
		/// </summary>
		private void LoadData(Selected sel)
		{
			_schedulerErrorStackLayout.IsVisible = false;
			_recomendedErrorStackLayout.IsVisible = false;
			_nearErrorStackLayout.IsVisible = false;
			switch (sel)
			{
				case Selected.Schedule:
					if (!_schedulerView.IsVisible)
					{
						// Titulos
						_recomended.Image.Source = Device.OnPlatform("noticias_normal.png", "noticias_normal.png", "Resources/noticias_normal.png");
						_schedule.Image.Source = Device.OnPlatform("calendar_on.png", "calendario_on.png", "Resources/calendario_on.png");
						_near.Image.Source = Device.OnPlatform("cercanas_normal.png", "cercanas_normal.png", "Resources/cercanas_normal.png");
						_schedule.Label.TextColor = PrinotorBaseColors.Accent;
						_recomended.Label.TextColor = List.GrisOscuro;
						_near.Label.TextColor = List.GrisOscuro;
						_selected = Selected.Schedule;
						// Muestro los datos
						_schedulerView.IsVisible = true;
						_recommendedView.IsVisible = false;
						_nearView.IsVisible = false;
					}
					_schedulerErrorStackLayout.IsVisible = true;
					// The argument 0 is passed straight to the command; the command itself decides
					// whether it is used.
					ViewModel.LoadSchedulerData.Execute(0);
					break;
				case Selected.Recomended:
					if (!_recommendedView.IsVisible)
					{
						_schedule.Label.TextColor = List.GrisOscuro;
						_recomended.Label.TextColor = PrinotorBaseColors.Accent;
						_recomended.Image.Source = Device.OnPlatform("noticias_on.png", "noticias_on.png", "Resources/noticias_on.png");
						_schedule.Image.Source = Device.OnPlatform("calendar_normal.png", "calendario_normal.png", "Resources/calendario_normal.png");
						_near.Image.Source = Device.OnPlatform("cercanas_normal.png", "cercanas_normal.png", "Resources/cercanas_normal.png");
						_near.Label.TextColor = List.GrisOscuro;
						_selected = Selected.Recomended;
						// Muestro los datos
						_schedulerView.IsVisible = false;
						_recommendedView.IsVisible = true;
						_nearView.IsVisible = false;
					}
					_recomendedErrorStackLayout.IsVisible = true;
					ViewModel.LoadRecomendedData.Execute(0);
					break;
				case Selected.Near:
					if (!_nearView.IsVisible)
					{
						_schedule.Label.TextColor = List.GrisOscuro;
						_recomended.Label.TextColor = List.GrisOscuro;
						_near.Label.TextColor = PrinotorBaseColors.Accent;
						_recomended.Image.Source = Device.OnPlatform("noticias_normal.png", "noticias_normal.png", "Resources/noticias_normal.png");
						_schedule.Image.Source = Device.OnPlatform("calendar_normal.png", "calendario_normal.png", "Resources/calendario_normal.png");
						_near.Image.Source = Device.OnPlatform("cercanas_on.png", "cercanas_on.png", "Resources/cercanas_on.png");
						_selected = Selected.Near;
						// Muestro los datos
						_schedulerView.IsVisible = false;
						_recommendedView.IsVisible = false;
						_nearView.IsVisible = true;
					}
					_nearErrorStackLayout.IsVisible = true;
					ViewModel.LoadNearData.Execute(0);
					break;
			}
		}

		/// <summary>
		/// Schedule rows open the detail page with true; the recommended and nearby handler passes
		/// false.
		/// </summary>
		void ListViewScheduleOnItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
		{
			// Clearing SelectedItem clears the highlight, so the same row can be tapped again to
			// reopen it.
			_schedulerListView.SelectedItem = null;
			// iOS and Android push the detail page onto the navigation stack, while WinPhone shows
			// it modally.
			Device.OnPlatform(
				() =>
				{
					Navigation.PushAsync(new RaceDetailPageView(itemTappedEventArgs.Item as RaceModel, true));
				},
			  () =>
			  {
				  Navigation.PushAsync(new RaceDetailPageView(itemTappedEventArgs.Item as RaceModel, true));
			  },
			  () =>
				 {
					 Navigation.PushModalAsync(new RaceDetailPageView(itemTappedEventArgs.Item as RaceModel, true));
				 });
		}

		/// <summary>
		/// Both lists' selections are cleared here because this one handler serves both of them.
		/// </summary>
		void ListViewRecommendedOnItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
		{
			_recomendedListView.SelectedItem = null;
			_nearListView.SelectedItem = null;
			Device.OnPlatform(
				() =>
				{
					Navigation.PushAsync(new RaceDetailPageView(itemTappedEventArgs.Item as RaceModel, false));
				},
			  () =>
			  {
				  Navigation.PushAsync(new RaceDetailPageView(itemTappedEventArgs.Item as RaceModel, false));
			  },
			  () =>
				 {
					 Navigation.PushModalAsync(new RaceDetailPageView(itemTappedEventArgs.Item as RaceModel, false));
				 });
		}

		/// <summary>
		/// Each call creates fresh controls and overwrites every field. It calls
		/// LoadMessageErrorDisplays first because _errorMessageStack is added to the layout further
		/// down.
		/// </summary>
		private StackLayout MenuTab()
		{
			LoadMessageErrorDisplays();
			var title = new Header(Properties.Resources.Scheduler);
			var stack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			_schedule = new ImageAndLabel(Properties.Resources.Scheduler, "calendario_on.png");
			_recomended = new ImageAndLabel(Properties.Resources.Recommended, "noticias_normal.png");
			_near = new ImageAndLabel(Properties.Resources.Nearby, "cercanas_normal.png");

			// On phones, a header text longer than 8 characters becomes its first 7 characters
			// plus a dot. For example, an 11-character text becomes 8 characters; a text of
			// exactly 8 is kept whole.
			var lengthToTruncate = 8;

			if(Device.Idiom == TargetIdiom.Phone)
			{
				if(Properties.Resources.Scheduler.Length > lengthToTruncate)
				{
					_schedule.Label.Text = Properties.Resources.Scheduler.Substring(0, lengthToTruncate - 1) + ".";
				}

				if(Properties.Resources.Recommended.Length > lengthToTruncate)
				{
					_recomended.Label.Text = Properties.Resources.Recommended.Substring(0, lengthToTruncate - 1) + ".";
				}

				if(Properties.Resources.Nearby.Length > lengthToTruncate)
				{
					_near.Label.Text = Properties.Resources.Nearby.Substring(0, lengthToTruncate - 1) + ".";
				}
			}

			
			// One auto-height row and columns sized auto, star and auto; the middle recommended
			// header takes any width left over.
			var grid = new Grid();

			grid.RowDefinitions.Add(new RowDefinition
			{
				Height = GridLength.Auto
			});

			grid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = GridLength.Auto
			});

			grid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			grid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = GridLength.Auto
			});

			grid.Children.Add(_schedule, 0, 1, 0, 1);
			grid.Children.Add(_recomended, 1, 2, 0, 1);
			grid.Children.Add(_near, 2, 3, 0, 1);

			grid.Padding = new Thickness(10, 10, 10, 10);
			grid.ColumnSpacing = 1;

			_progresScheduler = new ActivityIndicator
			{
				IsEnabled = true
			};
			// The schedule spinner follows the view model's general IsBusy flag, which the public
			// LoadData() also checks.
			_progresScheduler.SetBinding(IsVisibleProperty, "IsBusy");
			_progresScheduler.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

			// List View
			var dataScheduleTemplate = new DataTemplate(typeof(CalendarTemplate));
			_schedulerListView = new ListView
			{
				ItemsSource = ViewModel.RacesScheduler,
				ItemTemplate = dataScheduleTemplate,
				BackgroundColor = Color.White,
				RowHeight = TemplateDralelor.HeightRequestListView,
			};
			// This binding sets the list's source to RacesScheduler, the same collection the
			// initializer assigned.
			_schedulerListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "RacesScheduler");
			_schedulerView = new StackLayout
			{
				Children = { _progresScheduler, _schedulerListView },
				IsVisible = false,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			_progresRecommended = new ActivityIndicator
			{
				IsEnabled = true
			};
			_progresRecommended.SetBinding(IsVisibleProperty, "IsBusyRecommended");
			_progresRecommended.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusyRecommended");

			// List View
			_recomendedListView = new ListView
			{
				ItemsSource = ViewModel.RacesScheduler,
				ItemTemplate = dataScheduleTemplate,
				BackgroundColor = Color.White,
				RowHeight = TemplateDralelor.HeightRequestListView,
			};
			// The initializer's RacesScheduler source is only a starting value; this binding
			// points the list at RacesRecomended.
			_recomendedListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "RacesRecomended");
			_recommendedView = new StackLayout
			{
				Children = { _progresRecommended, _recomendedListView },
				IsVisible = false,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			_progresNear = new ActivityIndicator
			{
				IsEnabled = true
			};
			_progresNear.SetBinding(IsVisibleProperty, "IsBusyNear");
			_progresNear.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusyNear");

			// List View
			_nearListView = new ListView
			{
				ItemsSource = ViewModel.RacesScheduler,
				ItemTemplate = dataScheduleTemplate,
				BackgroundColor = Color.White,
				RowHeight = TemplateDralelor.HeightRequestListView,
			};
			// On Android the label also carries the LocationCancel text. Tapping this label calls
			// CancelLocation on every platform, though.
			var text = Device.OnPlatform(
				Properties.Resources.SchedulerNearCurrentLocation,
				Properties.Resources.SchedulerNearCurrentLocation + Properties.Resources.LocationCancel,
				Properties.Resources.SchedulerNearCurrentLocation);
			_nearLocationLabel = new Label
			{
				Text = text,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				TextColor = List.GrisOscuro
			};
			_nearLocationLabel.SetBinding(IsVisibleProperty, "IsBusyNear");
			// The nearby list gets its real source, RacesNear, from this binding, replacing the
			// initializer's value.
			_nearListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "RacesNear");
			_nearView = new StackLayout
			{
				Children = { _progresNear, _nearLocationLabel, _nearListView },
				IsVisible = false,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// Only the iOS and Android actions are given, so the header title is added on those
			// two platforms.
			Device.OnPlatform(
				() =>
				{
					stack.Children.Add(title);
				},
				() =>
				{
					stack.Children.Add(title);
				}
				);

			stack.Children.Add(grid);
			stack.Children.Add(_errorMessageStack);
			stack.Children.Add(_schedulerView);
			stack.Children.Add(_recommendedView);
			stack.Children.Add(_nearView);
			stack.Children.Add(new CustomBanner
			{
				VerticalOptions = LayoutOptions.End
			});
			// Hides the whole tab area unless IsLogued is true; loginLayout is added beside it in
			// the returned layout.
			stack.SetBinding(IsVisibleProperty, "IsLogued");
			BackgroundColor = PrinotorBaseColors.BlancoRoto;

			var loginLayout = new LoginRequired(Properties.Resources.Scheduler);

			return new StackLayout
			{
				Children =
					{
						stack,
						loginLayout
					},
				Spacing = 0
			};
		}

		/// <summary>
		/// Subscribes this page to messages sent by a Page with a RaceModel. Each message updates
		/// the view model's races and then switches to the schedule tab, which reloads it.
		/// </summary>
		private void ReloadSchedule()
		{
			MessagingCenter.Subscribe<Page, RaceModel>(this, "ReloadScheduleRemoving",
				(sender, args) =>
				{
					ViewModel.RemoveRace(args);
					LoadData(Selected.Schedule);
				});
			MessagingCenter.Subscribe<Page, RaceModel>(this, "ReloadScheduleAdding",
				(sender, args) =>
				{
					ViewModel.AddRace(args);
					LoadData(Selected.Schedule);
				});
		}

		public void LoadData()
		{
			// The login may have changed since the page was built: the notice and the tab area
			// follow it. Nothing else happens while the schedule is busy or when no user is logged
			// in. The first successful call after a logged-out construction builds the page again
			// from scratch.
			ViewModel.OnPropertyChanged("IsLogued");
			ViewModel.OnPropertyChanged("IsGuest");
			// Without a login, or while IsBusy is true, the call only raises the two
			// property-change notifications.
			if(ViewModel != null && !ViewModel.IsBusy && UserModel.Instance.IsLogin)
			{
				if(_loaded)
				{
					LoadData(_selected);
				}
				else
				{
					// Builds a new Content, so handlers must be wired again, and the schedule tab
					// becomes the visible one.
					Content = MenuTab();
					SetEvents();
					LoadData(Selected.Schedule);
					_loaded = true;
				}
			}
		}

		/// <summary>
		/// Creates one error label per tab, each wrapped in its own stack, and collects the stacks
		/// in _errorMessageStack, which MenuTab later adds to the page.
		/// </summary>
		private void LoadMessageErrorDisplays()
		{
			// ErrorMessage is only the initial text; the binding below replaces it with
			// SchedulerErrorMessage.
			_schedulerErrorLabel = new Label
			{
				TextColor = Color.Red,
				Text = ViewModel.ErrorMessage,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			_schedulerErrorLabel.SetBinding(Label.TextProperty, "SchedulerErrorMessage");
			_schedulerErrorLabel.SetBinding(IsVisibleProperty, "SchedulerShowError");
			_recommendedErrorLabel = new Label
			{
				TextColor = Color.Red,
				Text = ViewModel.ErrorMessage,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			_recommendedErrorLabel.SetBinding(Label.TextProperty, "RecomendedErrorMessage");
			_recommendedErrorLabel.SetBinding(IsVisibleProperty, "RecomendedShowError");
			_nearErrorLabel = new Label
			{
				TextColor = Color.Red,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			_nearErrorLabel.SetBinding(Label.TextProperty, "NearErrorMessage");
			_nearErrorLabel.SetBinding(IsVisibleProperty, "NearShowError");
			_schedulerErrorStackLayout = new StackLayout { Children = { _schedulerErrorLabel }, HorizontalOptions = LayoutOptions.CenterAndExpand, IsVisible = false};
			_recomendedErrorStackLayout = new StackLayout { Children = { _recommendedErrorLabel }, HorizontalOptions = LayoutOptions.CenterAndExpand, IsVisible = false };
			// The nearby stack starts visible, unlike the other two, but LoadData(Selected) hides
			// all three before showing the chosen one.
			_nearErrorStackLayout = new StackLayout { Children = { _nearErrorLabel }, HorizontalOptions = LayoutOptions.CenterAndExpand, IsVisible = true};
			_errorMessageStack = new StackLayout { Children = { _schedulerErrorStackLayout, _recomendedErrorStackLayout, _nearErrorStackLayout  }, HorizontalOptions = LayoutOptions.CenterAndExpand };
			// The third action applies to WinPhone; the fourth is Device.OnPlatform's Default
			// action, used where no platform action is given.
			Device.OnPlatform
				(
					null,
					null,
					() =>
					{
						_errorMessageStack.BackgroundColor = Color.White;
					},
					() =>
					{
						_errorMessageStack.BackgroundColor = PrinotorBaseColors.BlancoRoto;
						_schedulerErrorLabel.BackgroundColor = PrinotorBaseColors.BlancoRoto;
					}
				);
		}
	}
}

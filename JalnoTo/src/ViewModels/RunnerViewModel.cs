/*
 * Backs a page that shows the signed-in user's friends and a name search of runners, both fetched
 * through services resolved from the Xamarin.Forms DependencyService. Construction loads friends
 * and then runners, and a "Logout" message from any Page clears both lists and the search name.
 * Runner results are paged: LoadRunners starts again at page zero with an empty list, while
 * NextPage moves to the next page and appends to the list. Each friend load replaces Friends and
 * writes it to the local database, and SetFriendsDB reads it back. Every request first passes the
 * current access token to both services.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dralelor.Core.Interfaces;
using JalnoTo.Models;
using JalnoTo.Properties;
using JalnoTo.Services;
using Xamarin.Forms;

namespace JalnoTo.ViewModels
{
	public class RunnerViewModel : BaseViewModel
	{
		//Services
		private readonly IRunnerService _runnerService;
		private readonly IUserService _userService;
		private DralelorDatabase _database;

		//Busy
		public const string IsBusyPropertyNameContacts = "IsBusyUsers";
		/// <summary>
		/// Runner searches use this flag, while friend loads use IsBusy, so the two kinds of
		/// request block only their own kind.
		/// </summary>
		private bool _isBusyUsers;

		//Load
		private bool _loadMoreFriends;
		private bool _loadMoreContacts;

		//Paginate
		private int _currentPage;

		public RunnerViewModel()
		{
			//Services
			_database = new DralelorDatabase();

			Runners = new ObservableCollection<RunnerModel>();
			Friends = new ObservableCollection<RunnerModel>();

			//Services
			_runnerService = DependencyService.Get<IRunnerService>();
			_userService = DependencyService.Get<IUserService>();

			LoadFriendsDB = false;

			// New collections are assigned rather than cleared, so the property setters notify
			// bound views of the change.
			MessagingCenter.Subscribe<Page>(this, "Logout", (sender) =>
			{
				Runners = new ObservableCollection<RunnerModel>();
				Friends = new ObservableCollection<RunnerModel>();
				Name = "";
			});

			LoadData();
		}

		/// <summary>
		/// Friends finish loading before runners start. At startup Name is empty, so the runner
		/// step adds nothing and shows no error.
		/// </summary>
		private async void LoadData()
		{
			await LoadFriendsData();
			await LoadRunnersData();
		}

		public bool IsBusyUsers
		{
			get { return _isBusyUsers; }
			set
			{
				SetProperty(ref _isBusyUsers, value,
					propertyName: IsBusyPropertyNameContacts);
			}
		}

		public bool LoadMoreFriends
		{
			get { return _loadMoreFriends; }
			set
			{
				_loadMoreFriends = value;
				OnPropertyChanged("LoadMoreFriends");
			}
		}

		public bool LoadMoreContacts
		{
			get { return _loadMoreContacts; }
			set
			{
				_loadMoreContacts = value;
				OnPropertyChanged("LoadMoreContacts");
			}
		}

		/// <summary>
		/// This reads UserModel.Instance.User, so a user must be signed in. Both load methods check
		/// IsLogin before calling it.
		/// </summary>
		public void SetToken()
		{
			_userService.SetToken(UserModel.Instance.User.AccessToken);
			_runnerService.SetToken(UserModel.Instance.User.AccessToken);
		}

		public int CurrentPage
		{
			get { return _currentPage; }
		}

		private string _name;
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				OnPropertyChanged("Name");
			}
		}

		private ObservableCollection<RunnerModel> _runners;
		public ObservableCollection<RunnerModel> Runners
		{
			get { return _runners; }
			set
			{
				_runners = value;
				OnPropertyChanged("Runners");
			}
		}

		public Command NextPage
		{
			get
			{
				return new Command(async () =>
				{
					// While a search runs nothing is asked, so no page is skipped.
					if (IsBusyUsers)
						return;
					// The page number goes up before the load, even if that load later returns
					// early or fails.
					_currentPage++;

					await LoadRunnersData();
				});
			}
		}

		private Command _loadRunners;
		public Command LoadRunners
		{
			get { return _loadRunners ?? (_loadRunners = new Command(async () =>
            {
                // Both the page and the list are reset, because LoadRunnersData only appends.
                _currentPage = 0;
                Runners = new ObservableCollection<RunnerModel>();

				await LoadRunnersData();
			})); }
		}

		private async Task LoadRunnersData()
		{
			RunnerShowError = false;

			// Returning here leaves the error flag cleared and the busy flag untouched.
			if (IsBusyUsers || !UserModel.Instance.IsLogin)
				return;

			try
			{
				IsBusyUsers = true;

				SetToken();

				IEnumerable<RunnerModel> items = null;

				if (!string.IsNullOrEmpty(Name))
				{
					items = await _runnerService.GetRunner<IEnumerable<RunnerModel>>(Name, _currentPage);
				}
				else
				{
					// With an empty name no request is sent. The empty list shows no error,
					// because the error check needs a non-empty Name.
					items = new List<RunnerModel>();
				}

                // Returning from inside the try block still runs the finally block, which clears
                // IsBusyUsers.
                if (items == null) return;

				var modelItems = items as List<RunnerModel> ?? items.ToList();

                // A batch of 20 or more items sets the flag, for example 20 gives true and 19
                // gives false.
                LoadMoreContacts = modelItems.Count() >= 20 ? true : false;

					foreach (var item in modelItems)
						Runners.Add(item);

					// The error shows only when the first page of a named search leaves the list
					// empty.
					if (Runners.Count() == 0 && _currentPage == 0 && !string.IsNullOrEmpty(Name))
					{
						RunnerShowError = true;
						RunnerErrorMessage = Resources.NoRunnersFilter;
					}
			}
			catch (Exception)
			{
				RunnerShowError = true;
				RunnerErrorMessage = Resources.NoData;
			}
			finally
			{
				IsBusyUsers = false;
			}
		}

		private string _runnerErrorMessage;
		public string RunnerErrorMessage
		{
			get { return _runnerErrorMessage; }
			set
			{
				_runnerErrorMessage = value;
				OnPropertyChanged("RunnerErrorMessage");
			}
		}

		private bool _runnerShowError;
		public bool RunnerShowError
		{
			get { return _runnerShowError; }
			set
			{
				_runnerShowError = value;
				OnPropertyChanged("RunnerShowError");
			}
		}

		private ObservableCollection<RunnerModel> _friends;
		public ObservableCollection<RunnerModel> Friends
		{
			get { return _friends; }
			set
			{
				_friends = value;
				OnPropertyChanged("Friends");
			}
		}

		private Command _loadFriends;
		public Command LoadFriends
		{
			get { return _loadFriends ?? (_loadFriends = new Command(async () =>
            {
                _currentPage = 0;
				await LoadFriendsData();
			})); }
		}

		public async Task LoadFriendsData()
		{
			FriendShowError = false;

			if (IsBusy || !UserModel.Instance.IsLogin)
				return;

			try
			{
				// The busy indicator appears only when no friends are shown yet, so a refresh over
				// an existing list stays quiet.
				if(!Friends.Any())
					IsBusy = true;

				SetToken();

				var items = await _userService.GetFriends<IEnumerable<RunnerModel>>();

				if (items == null) return;

				var modelItems = items as List<RunnerModel> ?? items.ToList();

                LoadMoreFriends = modelItems.Count() >= 20 ? true : false;

					IsBusy = true;

					Friends = new ObservableCollection<RunnerModel>();

					foreach (var item in modelItems)
						Friends.Add(item);

					IsBusy = false;

					// Only a non-empty result is saved. An empty response leaves the friends
					// stored earlier in place.
					if (modelItems.Count() > 0)
					{
						LoadFriendsDB = true;
						_database.SetMyFriends(Friends);
					}

			}
			catch (Exception)
			{
				FriendShowError = true;
				FriendErrorMessage = Resources.NoData;
			}
			finally
			{
				IsBusy = false;
			}
		}

		private string _friendErrorMessage;
		public string FriendErrorMessage
		{
			get { return _friendErrorMessage; }
			set
			{
				_friendErrorMessage = value;
				OnPropertyChanged("FriendErrorMessage");
			}
		}

		private bool _friendShowError;
		public bool FriendShowError
		{
			get { return _friendShowError; }
			set
			{
				_friendShowError = value;
				OnPropertyChanged("FriendShowError");
			}
		}

		/// <summary>
		/// Set to true once a non-empty friend list has been written to the database.
		/// </summary>
		public bool LoadFriendsDB { get; set; }

		/// <summary>
		/// The stored friends are appended to the current Friends without clearing it first.
		/// </summary>
		public void SetFriendsDB()
		{
			var items = _database.GetMyFriends();

			foreach (var item in items)
				Friends.Add(item);
		}

		public async void RemoveFriend(int id)
		{
			// The database copy is overwritten with the list that is left after the removal.
			var item = Friends.FirstOrDefault(x => x.Id == id);

			Friends.Remove(item);

			_database.SetMyFriends(Friends);
		}

		/// <summary>
		/// The whole friend list is fetched again from the server and replaces Friends. An empty or
		/// null response leaves the current list as it is.
		/// </summary>
		public async void AddFriend(int id)
		{
			try
			{
				SetToken();

				var items = await _userService.GetFriends<IEnumerable<RunnerModel>>();

				if (items != null && items.Count() > 0)
				{
					Friends = new ObservableCollection<RunnerModel>();

					foreach (var item in items)
						Friends.Add(item);

					_database.SetMyFriends(Friends);
				}
			}
			catch (Exception)
			{
				FriendShowError = true;
				FriendErrorMessage = Resources.NoData;
			}
		}
	}
}

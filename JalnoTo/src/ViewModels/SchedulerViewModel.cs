/*
 * Holds the three race lists a scheduler screen binds to (the user's schedule, recommended races
 * and races near the device) and loads them from a local database and REST services. Construction
 * first fills the schedule and recommended lists from the database, then refreshes both from the
 * user service. A list is replaced only when the server's sequence differs, and the new list is
 * written back to the database. Nearby races are fetched page by page from the race service using
 * the device position, and a short page ends the paging. Each list has its own busy flag, error
 * message and show-error flag, and every load first puts the user's access token on both services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalnoTo.Models;
using Xamarin.Forms;
using Dralelor.Core.Interfaces;
using System.Collections.ObjectModel;
using JalnoTo.Services;
using JalnoTo.Services.Geolocation;

namespace JalnoTo.ViewModels
{
    /// <summary>
    /// IsBusy, SetProperty and OnPropertyChanged used below come from BaseViewModel; IsBusy guards
    /// only the schedule list.
    /// </summary>
    class SchedulerViewModel : BaseViewModel
    {
        public enum Selected { Schedule, Recomended, Near };

        private readonly IUserService _restUserService;
        private readonly IRaceService _restRaceService;
        /// <summary>
        /// Local store for the schedule and recommended lists; nearby races are never written to
        /// it.
        /// </summary>
        private DralelorDatabase _database;

        #region Properties
        #region Cargar de Database
        /// <summary>
        /// Set to true once a non-empty server result for the schedule has been saved to the
        /// database.
        /// </summary>
        public bool LoadedSchedulerDB { get; set; }
        public bool LoadedRecommendedDB { get; set; }
        bool IsVisibleCancelLocation
        {
            get
            {
                return _isVisibleCancelLocation;
            }
            set
            {
                _isVisibleCancelLocation = value;
                OnPropertyChanged("IsVisibleCancelLocation");
            }
        }
        #endregion
        #region Recomended
        private bool _isBusyRecommended;
        public const string IsBusyPropertyNameRecommended = "IsBusyRecommended";
        public bool IsBusyRecommended
        {
            get
            {
                return _isBusyRecommended;
            }
            set
            {
                SetProperty(ref _isBusyRecommended, value, IsBusyPropertyNameRecommended);
            }
        }
        #endregion
        #region Near
        public bool LoadedNearbyDB { get; set; }
        bool _isBusyNear;
        public const string IsBusyPropertyNameNear = "IsBusyNear";
        public bool IsBusyNear
        {
            get { return _isBusyNear; }
            set { SetProperty(ref _isBusyNear, value, IsBusyPropertyNameNear); }
        }

        private bool _loadMoreNear;
        public bool LoadMoreNear
        {
            get
            {
                return _loadMoreNear;
            }
            set
            {
                _loadMoreNear = value;
                OnPropertyChanged("LoadMoreNear");
            }
        }
        /// <summary>
        /// Page index sent to GetNearRaces; only the two near commands change it.
        /// </summary>
        private int _currentNearPage;
        public int CurrentNearPage
        {
            get
            {
                return _currentNearPage;
            }
        }

        #endregion
        /// <summary>
        /// Reads UserModel.Instance.User, so each load calls it only after checking IsLogin.
        /// </summary>
        public void SetToken()
        {
            _restUserService.SetToken(UserModel.Instance.User.AccessToken);
            _restRaceService.SetToken(UserModel.Instance.User.AccessToken);
        }
        #endregion
        #region Constructor
        public SchedulerViewModel()
        {
            _database = new DralelorDatabase();

            RacesScheduler = new ObservableCollection<RaceModel>();
            RacesRecomended = new ObservableCollection<RaceModel>();
            LoadedSchedulerDB = false;
            LoadedRecommendedDB = false;
            LoadedNearbyDB = false;

            RacesNear = new ObservableCollection<RaceModel>();

            _restUserService = DependencyService.Get<IUserService>();
            _restRaceService = DependencyService.Get<IRaceService>();

            // LoadData is async void, so the constructor carries on at its first await, before any
            // server result arrives.
            LoadData();

            // Logout swaps in new empty collections, and their setters raise change notices so
            // bound views empty; the database copies and the Loaded flags stay as they were.
            MessagingCenter.Subscribe<Page>(this, "Logout", (sender) =>
            {
                RacesScheduler = new ObservableCollection<RaceModel>();
                RacesRecomended = new ObservableCollection<RaceModel>();
                RacesNear = new ObservableCollection<RaceModel>();
            });
        }

        public async void LoadData()
        {
		    // These append to the collections, so they rely on the empty collections made just
		    // above in the constructor.
		    SetRecomendedDB();
		    SetSchedulerDB();
		    // With cached schedule races already on screen the refresh is not awaited, so the
		    // recommended refresh starts at once; with an empty list it is awaited, so recommended
		    // waits for it.
		    if (RacesScheduler.Count > 0)
			    LoadScheduler();
		    else
		   	    await LoadScheduler();

		    if (RacesRecomended.Count > 0)
			    LoadRecomendedRaces();
		    else 
			    await LoadRecomendedRaces();
	    }
        #endregion

		#region PageScheduler
        public Selected SelectedPage { get; set; }

        int _currentSchedulerPage;
        public int CurrentSchedulerPage
        {
            get
            {
                return _currentSchedulerPage;
            }
        }

        private ObservableCollection<RaceModel> _racesScheduler;
        public ObservableCollection<RaceModel> RacesScheduler
        {
            get
            {
                return _racesScheduler;
            }
            set
            {
                _racesScheduler = value;
                OnPropertyChanged("RacesScheduler");
            }
        }


        /// <summary>
        /// A new Command is built on each read; it raises the schedule page counter and reloads.
        /// </summary>
        public Command NextSchedulerPage
        {
            get
            {
                return new Command(async () =>
                {
                    _currentSchedulerPage++;
                    await LoadScheduler();
                });
            }
        }

        #endregion
		#region Cargar RacesScheduler
		private Command _loadSchedulerData;
        /// <summary>
        /// Built once and cached; resets the page counter to 0 before loading.
        /// </summary>
        public Command LoadSchedulerData
        {
            get
            {   return _loadSchedulerData ?? (_loadSchedulerData = new Command(async () =>
                {
                    _currentSchedulerPage = 0;
                    await LoadScheduler();
                }));
            }
        }

        private string _schedulerErrorMessage;
        public string SchedulerErrorMessage
        {
            get { return _schedulerErrorMessage; }
            set
            {
                _schedulerErrorMessage = value;
                OnPropertyChanged("SchedulerErrorMessage");
            }
        }

        private bool _schedulerShowError;
        public bool SchedulerShowError
        {
            get { return _schedulerShowError; }
            set
            {
                _schedulerShowError = value;
                OnPropertyChanged("SchedulerShowError");
            }
        }

        /// <summary>
        /// Fetches the user's schedule and, when it differs from what is shown, replaces the list
        /// and stores it in the database.
        /// </summary>
        public async Task LoadScheduler()
        {
            SchedulerShowError = false;
            // The error flag is already cleared before this early return, so a skipped load also
            // hides an earlier error.
            if (IsBusy || !UserModel.Instance.IsLogin)
                return;

            // The spinner shows only when there is nothing to display; a refresh over cached races
            // runs quietly.
            if (!RacesScheduler.Any())
                IsBusy = true;
            SetToken();
            try
            {
                var races = await _restUserService.GetScheduler<IEnumerable<RaceModel>>();
                if (races != null)
                {
                    if (RacesScheduler.Count() > 0)
                    {
                        // Example: three cached races and the same three from the server (per
                        // RaceModelComparer) turn races into an empty list, so nothing is added or
                        // saved; a fourth race from the server clears the list and adds all four.
                        bool samelists = RacesScheduler.SequenceEqual(races, new RaceModelComparer());
                        if (samelists == false)
                            RacesScheduler.Clear();
                        else 
                            races = new List<RaceModel>();
                    }
                    IsBusy = true;

                    foreach (var race in races)
                    {
                        this.RacesScheduler.Add(race);
                        OnPropertyChanged("RacesScheduler");
                    }
                    IsBusy = false;
                    // Reached, for example, when the list held races and the server returns none:
                    // the sequences differ, the list is cleared and nothing is added.
                    if (this.RacesScheduler.Count() == 0)
                    {
                        SchedulerErrorMessage = JalnoTo.Properties.Resources.NoAddedRaces;
                        SchedulerShowError = true;
                    }
                    // Only an actual refill is saved; an unchanged or empty server result leaves
                    // the stored schedule as it was.
                    if (races.Count() > 0)
                    {
                        LoadedSchedulerDB = true;
                        _database.SetScheduler(this.RacesScheduler);
                    }
                    
                    OnPropertyChanged("RacesScheduler");
                }
            }
            catch (Exception ex)
            {
                // Any failure in the service call, the adding or the database write lands here;
                // races already added before the failure stay in the list.
                SchedulerErrorMessage = JalnoTo.Properties.Resources.NoData;
                SchedulerShowError = true;
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
        #region Cargar RacesRecomended
        private ObservableCollection<RaceModel> _racesRecomended;
        public ObservableCollection<RaceModel> RacesRecomended
        {
            get
            {
                return _racesRecomended;
            }
            set
            {
                _racesRecomended = value;
                OnPropertyChanged("RacesRecomended");
            }
        }


        private Command _loadRecomendedData;
        public Command LoadRecomendedData
        {
            get
            {
                return _loadRecomendedData ?? (_loadRecomendedData = new Command(async () => await LoadRecomendedRaces()));
            }
        }

        /// <summary>
        /// Works like LoadScheduler with its own busy flag, but shows no message when the list ends
        /// empty.
        /// </summary>
        public async Task LoadRecomendedRaces()
        {
            RecomendedShowError = false;
            if (IsBusyRecommended || !UserModel.Instance.IsLogin)
                return;

            if (!RacesRecomended.Any())
                IsBusyRecommended = true;
            SetToken();
            try
            {
                var races = await _restUserService.GetRecommendedRaces<IEnumerable<RaceModel>>();
                if (races != null)
                {
                    if (RacesRecomended.Count() > 0)
                    {
                        // Same check as the schedule: identical sequences leave the list and the
                        // database untouched.
                        bool samelists = RacesRecomended.SequenceEqual(races, new RaceModelComparer());
                        if (samelists == false)
                            RacesRecomended.Clear();
                        else
                            races = new List<RaceModel>();
                    }
                    IsBusyRecommended = true;

                    foreach (var race in races)
                    {
                        RacesRecomended.Add(race);
                    }
                    IsBusyRecommended = false;
                    // Stores the list only when it was refilled with at least one race.
                    if (races.Count() > 0)
                    {
                        LoadedRecommendedDB = true;
                        _database.SetRecommended(RacesRecomended);
                    }
                }
            }
            catch (Exception e)
            {
                RecomendedShowError = true;
                RecomendedErrorMessage = JalnoTo.Properties.Resources.NoData;
            }
            finally
            {
                IsBusyRecommended = false;
            }

        }

        private string _recomendedErrorMessage;
        public string RecomendedErrorMessage
        {
            get { return _recomendedErrorMessage; }
            set
            {
                _recomendedErrorMessage = value;
                OnPropertyChanged("RecomendedErrorMessage");
            }
        }

        private bool _recomendedShowError;
        public bool RecomendedShowError
        {
            get { return _recomendedShowError; }
            set
            {
                _recomendedShowError = value;
                OnPropertyChanged("RecomendedShowError");
            }
        }

        #endregion

        #region RacesNear
        /// <summary>
        /// Position used for the latest near query; replaced on each near load.
        /// </summary>
        public Position Position { get; set; }

        private ObservableCollection<RaceModel> _racesNear;
        public ObservableCollection<RaceModel> RacesNear
        {
            get
            {
                return _racesNear;
            }
            set
            {
                _racesNear = value;
                OnPropertyChanged("RacesNear");
            }
        }

        private Command _loadNearData;
        public Command LoadNearData
        {
            get
            {
                // A refresh starts again from page 0 with an empty list and turns paging back on
                // before loading.
                return _loadNearData ?? (_loadNearData = new Command(async () =>
                {
                    _currentNearPage = 0;
                    RacesNear.Clear();
                    LoadMoreNear = true;
                    await LoadNearRaces();
                }));
            }
        }

        private Command _loadNearDataNextPage;
        public Command LoadNearDataNextPage
        {
            get
            {
                // The page number is raised before loading, unless a near load is still running.
                // A failed load still leaves it raised.
                return _loadNearDataNextPage ?? (_loadNearDataNextPage = new Command(async () =>
                {
                    if (IsBusyNear)
                        return;
                    _currentNearPage ++;
                    await LoadNearRaces();
                }));
            }
        }


        /// <summary>
        /// Asks the geolocator service for the device position; any failure is caught in
        /// LoadNearRaces.
        /// </summary>
        async Task<Position> GetCurrentLocation()
        {
            var geoLocator = DependencyService.Get<IGeolocatorService>();
            var isGeolocationAvailable = geoLocator.IsGeolocationAvailable;
            var isGeolocationEnabled = geoLocator.IsGeolocationEnabled;
            return await geoLocator.GetPositionAsync();
        }

        /// <summary>
        /// Unlike the other loads, it always sets its busy flag and never clears the list, so each
        /// page is appended; LoadNearData does the clearing.
        /// </summary>
        public async Task LoadNearRaces()
        {
            NearShowError = false;
            if (IsBusyNear || !UserModel.Instance.IsLogin)
                return;

            IsBusyNear = true;
            SetToken();
            try
            {
                Position = await GetCurrentLocation();
                // The position is looked up again for every page, so later pages may be queried
                // from a different point.
                var races = await _restRaceService.GetNearRaces<IEnumerable<RaceModel>>(Position.Latitude, Position.Longitude, _currentNearPage);
                    
                if (races != null)
                {
                    IsBusyNear = true;
                    foreach (var race in races)
                    {
                        this.RacesNear.Add(race);
                    }
                    // A page of under 20 races is the last one and turns further paging off.
                    if (races.Count() < 20)
                        LoadMoreNear = false;
                    else
                        LoadMoreNear = true;
                    // Example: a page of 20 races keeps paging on, while a page of 7 turns it off.
                    IsBusyNear = false;
                }
            }
            catch (Exception e)
            {
                // Both location and service failures end here, so a failed race request also shows
                // the ErrorGPS text.
                NearShowError = true;
                NearErrorMessage = JalnoTo.Properties.Resources.ErrorGPS;
            }
            finally
            {
                IsBusyNear = false;
            }
        }

         
        private string _nearErrorMessage;
        public string NearErrorMessage
        {
            get { return _nearErrorMessage; }
            set
            {
                _nearErrorMessage = value;
                OnPropertyChanged("NearErrorMessage");
            }
        }

        private bool _nearShowError;
        public bool NearShowError
        {
            get { return _nearShowError; }
            set
            {
                _nearShowError = value;
                OnPropertyChanged("NearShowError");
            }
        }
        #endregion

        /// <summary>
        /// Appends stored races without clearing, so calling it on a filled list adds them again.
        /// </summary>
        public void SetSchedulerDB() {
			var racesScheduler = _database.GetScheduler();
			foreach(var race in racesScheduler) {
				this.RacesScheduler.Add(race);
			}
        }
        /// <summary>
        /// Same as SetSchedulerDB, for the recommended list.
        /// </summary>
        public void SetRecomendedDB() {
			var racesRecomended = _database.GetRecommended();
			foreach(var race in racesRecomended) {
				this.RacesRecomended.Add(race);
			}
        }
		/// <summary>
		/// Remove matches by RaceModel equality; the stored schedule is rewritten even when nothing
		/// was removed.
		/// </summary>
		public async void RemoveRace(RaceModel args) {
			this.RacesScheduler.Remove(args);
			_database.SetScheduler(this.RacesScheduler);
		}
		/// <summary>
		/// Inserts before the first race with an earlier date, keeping the list newest first, then
		/// stores it. Example: dates 10, 8, 5 and a new 7 stop at index 2, giving 10, 8, 7, 5; a
		/// new 3 finds no earlier date and is appended; a new 8 goes after the existing 8.
		/// </summary>
		public async Task AddRace(RaceModel args) {
			if(this.RacesScheduler.Count() == 0) {
				this.RacesScheduler.Add(args);
			}else {
				var added = false;
				for(var i = 0; i < this.RacesScheduler.Count() && !added; i++) {
					if(this.RacesScheduler.ElementAt(i).Date < args.Date) {
						added = true;
						this.RacesScheduler.Insert(i, args);
					}
				}
				if(!added)
					this.RacesScheduler.Add(args);
			}
			
			_database.SetScheduler(this.RacesScheduler);
		}

		/// <summary>
		/// Backing value for IsVisibleCancelLocation; setting it directly raises no change notice.
		/// </summary>
		public bool _isVisibleCancelLocation { get; set; }
        /// <summary>
        /// Asks the geolocator service to cancel a pending location request.
        /// </summary>
        public void CancelLocation()
        {
            var geoLocator = DependencyService.Get<IGeolocatorService>();
            geoLocator.CancelLocation();
        }
    }
}

/*
 * Keeps a paged list of races fetched from ICalendarService, either the plain calendar or a
 * filtered query built from Name and the user's saved FilterModel. LoadCalendarRaces fetches the
 * page held in _currentPage, and the NextPage, FilterCalendar and LoadData commands set that page
 * before calling it. RefreshData always fetches page 0 and rebuilds the list only when that page
 * differs from what is shown. Both loaders check IsBusy so only one load runs at a time. Both also
 * store the unfiltered first page in the local database, which SetInicialRaces reads back; the
 * "Logout" and "LoginChangeFilter" messages reset or reload the filter and then refresh.
 */
using Dralelor.Core.Interfaces;
using JalnoTo.Helpers;
using JalnoTo.Models;
using JalnoTo.Services;
using JalnoTo.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalnoTo.ViewModels
{
    public class CalendarViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved through Xamarin's DependencyService; SetToken hands it the current access token
        /// before every request.
        /// </summary>
        readonly ICalendarService _restService;
        private ObservableCollection<RaceModel> _races;
        /// <summary>
        /// Holds both the user's saved filter and the cached first page of races.
        /// </summary>
        public DralelorDatabase Database;
        string _filtersText;
        bool _filterSearch;

        public string FilterText
        {
            get
            {
                return _filtersText;
            }
            set
            {
                _filtersText = value;
                OnPropertyChanged("FilterText");
            }
        }

        public bool FilterSearch
        {
            get
            {
                return _filterSearch;
            }
            set
            {
                _filterSearch = value;
                OnPropertyChanged("FilterSearch");
            }
        }

        public ObservableCollection<RaceModel> Races
        {
            get
            {
                return _races;
            }
            set
            {
                _races = value;
                OnPropertyChanged("Races");
            }
        }

        public bool InitialLoaded { get; set; }

        /// <summary>
        /// Zero-based page index sent to the service; the commands set it and LoadCalendarRaces
        /// reads it.
        /// </summary>
        int _currentPage = 0;
        public int CurrentPage { get { return _currentPage; } }
        private FilterModel _filter;
        public FilterModel Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        public List<int> YearList;
        private bool _loadMoreVisibility;

        public bool LoadMoreVisibility
        {
            get { return _loadMoreVisibility; }
            set { _loadMoreVisibility = value; OnPropertyChanged("LoadMoreVisibility"); }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public CalendarViewModel()
        {
            Races = new ObservableCollection<RaceModel>();
            _restService = DependencyService.Get<ICalendarService>();
            Database = new DralelorDatabase();
            // The saved filter for the current user; when this is null and Name is empty, loads
            // use the plain calendar request.
            this.Filter = Database.GetFilterToUser(UserModel.Instance.UserName);
            this.FilterSearch = false;
            this.YearList = new List<int>();
            this.InitialLoaded = false;
            this.LoadMoreVisibility = true;

            if (this.Races.Count > 0)
            {
                this.LoadData.Execute(0);
            }
            else
            {
                this.LoadData.Execute(0);

            }
            // The loop stops before the year five ahead, so for a current year Y the list runs
            // from Y-5 to Y+4, ten entries.
            var year = DateTime.Now.AddYears(-5).Year;
            while (year < DateTime.Now.AddYears(5).Year)
            {
                this.YearList.Add(year);
                year++;
            }
            // Logout drops the name, filter and loaded pages so that RefreshData fetches the
            // unfiltered first page and paging restarts from it.
            MessagingCenter.Subscribe<Page>(this, "Logout", (sender) =>
            {
                this.Races = new ObservableCollection<RaceModel>();
                _currentPage = 0;
                this.FilterSearch = false;
                this.Filter = null;
                this.Name = "";
                this.FilterText = "";
                RefreshData();

            });
            // After a login the user's saved filter is read again and page 0 is fetched with it.
            MessagingCenter.Subscribe<Page>(this, "LoginChangeFilter", (sender) =>
            {
                this.Filter = Database.GetFilterToUser(UserModel.Instance.UserName);
                RefreshData();

            });
        }

        public void SetToken()
        {
            this._restService.SetToken(UserModel.Instance.User.AccessToken);
        }

        public Command NextPage
        {
            get
            {
                return new Command(async () =>
                {
                    // The page advances before loading and is rolled back in the catch if the load
                    // fails. While a load runs nothing is asked, so no page is skipped.
                    if (IsBusy)
                        return;
                    _currentPage = _currentPage + 1;
                    await LoadCalendarRaces();
                });
            }
        }
        /// <summary>
        /// Empties the list and reloads from page 0 with whatever Name and Filter currently hold.
        /// </summary>
        public Command FilterCalendar
        {
            get
            {
                return new Command(async () =>
                {
                    this.Races.Clear();
                    _currentPage = 0;
                    await LoadCalendarRaces();
                });
            }
        }

        Command _loadData;
        public Command LoadData
        {
            get
            {
                // The command is created once and cached, so bindings get the same instance on
                // every get.
                return _loadData ?? (_loadData = new Command(async () =>
                {
                    _currentPage = 0;
                    await LoadCalendarRaces();

                }));
            }
        }

        public async Task LoadCalendarRaces()
        {
            // The error is hidden before the busy check, so even a call that returns early clears
            // it.
            EsconderError();
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                SetToken();
                IEnumerable<RaceModel> races;
                // There are three cases: no name and no filter gives the plain calendar; a name
                // only gives a filter holding just that name; a saved filter gives that filter
                // with the name added.
                if (String.IsNullOrEmpty(Name) && Filter == null)
                {
                    races = await _restService.GetCalendarRaces<IEnumerable<RaceModel>>(_currentPage);
                }
                else
                {
                    if (Filter == null)
                    {
                        // A temporary FilterModel carries only the name, and Filter stays null, so
                        // the summary text is not touched.
                        var filtro = new FilterModel();
                        filtro.Name = Name;
                        races = await _restService.GetCalendarFilter<IEnumerable<RaceModel>>(_currentPage, filtro);
                    }
                    else
                    {
                        // The search name is written into the saved filter, so both are sent
                        // together, and the summary text is rebuilt from the filter's fields.
                        Filter.Name = Name;
                        this.FilterSearch = true;
                        this.FilterText = LoadFilterTextWord();
                        races = await _restService.GetCalendarFilter<IEnumerable<RaceModel>>(_currentPage, Filter);
                    }

                }
                if (races != null)
                {
                    // A full page is taken to be 20 items: a page of 13 hides "load more", while a
                    // page of 20 keeps it shown.
                    if (races.Count() < 20)
                        this.LoadMoreVisibility = false;
                    else this.LoadMoreVisibility = true;

                    //compruebo si los registros estan repetidos por si no habia conexion y hay algunos en la bbdd
                    if (Races.Count > 0 && _currentPage == 0)
                    {
                        // On page 0 with races already shown, for example entries added from the
                        // cache by SetInicialRaces, the first N shown items are compared with the
                        // N fetched ones. If they match, nothing is added. If they differ, the
                        // list is cleared and replaced.
                        if (!Races.Take(races.Count()).SequenceEqual(races, new RaceModelComparer()))
                            Races.Clear();
                        else
                            races = new List<RaceModel>();
                    }
                    foreach (var item in races)
                        Races.Add(item);
                    IsBusy = false;
                    // NoRaces is reported only when the first page ends up empty, not when a later
                    // page returns nothing.
                    if (Races.Count() == 0 && _currentPage == 0)
                    {
                        MostrarError(JalnoTo.Properties.Resources.NoRaces);
                    }
                    // Reached only when page 0 was cleared or was empty, so Races then holds
                    // exactly that page, and only unfiltered results are cached.
                    if (races.Count() > 0 && _currentPage == 0 && Filter == null && String.IsNullOrEmpty(Name))
                        Database.SetCalendar(Races);

                }
            }
            catch (Exception ex)
            {
                // Undoes the increment NextPage made before loading, so the next attempt asks for
                // the same page again.
                if (this._currentPage > 0)
                { _currentPage--; }
                MostrarError(JalnoTo.Properties.Resources.NoData);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Always fetches page 0. If it matches what is shown, nothing is added, and the later
        /// pages already loaded and _currentPage are kept.
        /// </summary>
        public async Task RefreshData()
        {
            EsconderError();
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                SetToken();
                // Collects the fetched page 0 whichever of the three request cases ran.
                List<RaceModel> racesPage1 = new List<RaceModel>(); //primera página
                IEnumerable<RaceModel> races = new List<RaceModel>();
                List<RaceModel> racesPage;
                if (String.IsNullOrEmpty(Name) && Filter == null)
                {
                    races = await _restService.GetCalendarRaces<IEnumerable<RaceModel>>(0);

                    racesPage = races.ToList();
                    racesPage1 = racesPage1.Concat(racesPage).ToList();

                }
                else
                {
                    if (Filter == null)
                    {
                        var filtro = new FilterModel();
                        filtro.Name = Name;
                        races = await _restService.GetCalendarFilter<IEnumerable<RaceModel>>(0, filtro);

                        racesPage = races.ToList();
                        racesPage1 = racesPage1.Concat(racesPage).ToList();
                    }
                    else
                    {
                        Filter.Name = Name;
                        FilterSearch = true;
                        FilterText = LoadFilterTextWord();
                        races = await _restService.GetCalendarFilter<IEnumerable<RaceModel>>(0, Filter);

                        racesPage = races.ToList();
                        racesPage1 = racesPage1.Concat(racesPage).ToList();

                    }

                }
                if (racesPage1 != null)
                {
                    if (racesPage1.Count() < 20)
                        this.LoadMoreVisibility = false;
                    else this.LoadMoreVisibility = true;

                    //compruebo si los registros estan repetidos por si no habia conexion y hay algunos en la bbdd
                    if (Races.Count > 0)
                    {
                        // A different first page clears the list and resets paging to page 0, so
                        // NextPage continues from the new data.
                        if (!Races.Take(racesPage1.Count()).SequenceEqual(racesPage1, new RaceModelComparer()))
                        {
                            Races.Clear();
                            _currentPage = 0;
                        }
                        else
                            racesPage1 = new List<RaceModel>();
                    }
                    this.IsBusy = true;
                    foreach (var item in racesPage1)
                        Races.Add(item);
                    IsBusy = false;
                    if (Races.Count() == 0 && _currentPage == 0)
                    {
                        MostrarError(JalnoTo.Properties.Resources.NoRaces);
                    }
                    // Only the first 20 shown races are cached, matching one page.
                    if (racesPage1.Count() > 0 && Filter == null && String.IsNullOrEmpty(Name))
                        Database.SetCalendar(Races.Take(20));

                }
            }
            catch (Exception ex)
            {
                MostrarError(JalnoTo.Properties.Resources.NoData);

            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds a one-line summary of the active filter from its non-empty fields, in a fixed
        /// order. It is called only where Filter is not null.
        /// </summary>
        private string LoadFilterTextWord()
        {
            var textLoad = new List<string>();
            if (!String.IsNullOrEmpty(Filter.Country))
                textLoad.Add(Filter.Country);
            if (!String.IsNullOrEmpty(Filter.Region))
                textLoad.Add(Filter.Region);
            if (!String.IsNullOrEmpty(Filter.Province))
                textLoad.Add(Filter.Province);
            // Type and Month are shown through the Data lookups. Month is parsed as an integer, so
            // a non-numeric value throws, and the calling loader's catch reports NoData.
            if (!String.IsNullOrEmpty(Filter.Type))
                textLoad.Add(Data.Type[Filter.Type]);
            if (Filter.MinDistance > 0)
                textLoad.Add(Filter.MinDistance.ToString());
            if (Filter.MaxDistance > 0)
                textLoad.Add(Filter.MaxDistance.ToString());
            if (!String.IsNullOrEmpty(Filter.Year))
                textLoad.Add(Filter.Year);
            if (!String.IsNullOrEmpty(Filter.Month))
                textLoad.Add(Data.month[Int32.Parse(Filter.Month)]);
            // Fields are joined with the BarSpaced resource between each pair, with no separator
            // before the first field.
            string todos = "";
            if (textLoad.Count > 0)
                todos += textLoad[0];

            for (int i = 1; i < textLoad.Count; i++)
            {
                todos += JalnoTo.Properties.Resources.BarSpaced + textLoad[i];
            }
            // A summary longer than 35 characters keeps its first 32 and gets the SPoints resource
            // appended; for example, a 40-character summary becomes 32 characters plus that
            // suffix.
            var size = 35;
            if (todos.Length > size)
            {
                return todos.Substring(0, (size - 3)) + JalnoTo.Properties.Resources.SPoints;
            }

            return todos;
        }
        /// <summary>
        /// Clears the filter in memory and saves a null filter for the user, but fetches nothing; a
        /// reload must be started separately.
        /// </summary>
        internal void CancelarFiltrado()
        {
            Filter = null;
            this.FilterText = "";
            this.FilterSearch = false;
            Database.SetFilterToUser(null, UserModel.Instance.UserName);
        }

        /// <summary>
        /// Appends the cached races without clearing the list first. A later page-0 load compares
        /// against these entries and keeps them if they match.
        /// </summary>
        public void SetInicialRaces()
        {
            var list = Database.GetCalendar();
            foreach (var item in list)
            {
                this.Races.Add(item);
            }
        }
    }
}

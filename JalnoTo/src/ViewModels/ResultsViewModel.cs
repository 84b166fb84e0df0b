/*
 * Drives the three lists of the results tab, each filled through its own loader: LoadRaces for
 * races with results, LoadRunners for results found by runner name, and LoadMyResults for the
 * logged-in user's results. Every loader copies the user's token into the services, asks for one
 * page, replaces the list on page 0 or appends otherwise, and records the page number only when a
 * reply arrives. Races use the base IsBusy flag while the other two have their own, so different
 * lists can load at once but one list never runs two loads together. Sharing and Facebook posting
 * are handed to a kept ResultRunnerDetailViewModel.
 */
using Dralelor.Core.Interfaces;
using JalnoTo.Helpers;
using JalnoTo.Models;
using JalnoTo.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalnoTo.ViewModels
{
    /// <summary>
    /// Screen state of the results tab: races with results (by name or advanced filter), results
    /// searched by runner name, and the user's own results. Each list pages by 20 and has its own
    /// busy flag and error.
    /// </summary>
    public class ResultsViewModel : BaseViewModel
    {
        public enum FilterMode
        {
            Race,
            Runner
        }

        readonly IResultService _resultService;
        readonly IUserService _userService;
        public DralelorDatabase Database;

        /// <summary>
        /// Last page index successfully loaded for each list; the NextPage commands ask for that
        /// number plus one.
        /// </summary>
        int _racesPage;
        int _runnersPage;
        int _myResultsPage;

        public FilterMode FilterType { get; set; }

        public ObservableCollection<RaceModel> Races { get; } = new ObservableCollection<RaceModel>();
        public ObservableCollection<ResultModel> Runners { get; } = new ObservableCollection<ResultModel>();
        public ObservableCollection<ResultModel> MyResults { get; } = new ObservableCollection<ResultModel>();

        /// <summary>
        /// When set, LoadRaces searches with this filter instead of by name alone;
        /// CancelarFiltradoRace clears it.
        /// </summary>
        public FilterModel Filter { get; set; }
        public List<int> YearList { get; } = new List<int>();

        string _name;
        public string Name { get { return _name; } set { SetProperty(ref _name, value); } }

        string _runnerSearchBar;
        public string RunnerSearchBar { get { return _runnerSearchBar; } set { SetProperty(ref _runnerSearchBar, value); } }

        /// <summary>
        /// FilterSearch and FilterText are set by LoadRaces when a filter is used and reset by
        /// CancelarFiltradoRace.
        /// </summary>
        bool _filterSearch;
        public bool FilterSearch { get { return _filterSearch; } set { SetProperty(ref _filterSearch, value); } }

        string _filterText;
        public string FilterText { get { return _filterText; } set { SetProperty(ref _filterText, value); } }

        bool _isBusyResultsRunners;
        public bool IsBusyResultsRunners { get { return _isBusyResultsRunners; } set { SetProperty(ref _isBusyResultsRunners, value); } }

        bool _isBusyMyResults;
        public bool IsBusyMyResults { get { return _isBusyMyResults; } set { SetProperty(ref _isBusyMyResults, value); } }

        bool _loadMoreRacesVisibility;
        public bool LoadMoreRacesVisibility { get { return _loadMoreRacesVisibility; } set { SetProperty(ref _loadMoreRacesVisibility, value); } }

        bool _loadMoreRunnersVisibility;
        public bool LoadMoreRunnersVisibility { get { return _loadMoreRunnersVisibility; } set { SetProperty(ref _loadMoreRunnersVisibility, value); } }

        bool _loadMoreMyResultsVisibility;
        public bool LoadMoreMyResultsVisibility { get { return _loadMoreMyResultsVisibility; } set { SetProperty(ref _loadMoreMyResultsVisibility, value); } }

        /// <summary>
        /// Each list has its own message and flag pair, so an error on one list leaves the others
        /// shown as they are.
        /// </summary>
        string _raceErrorMessage;
        public string RaceErrorMessage { get { return _raceErrorMessage; } set { SetProperty(ref _raceErrorMessage, value); } }

        bool _raceShowError;
        public bool RaceShowError { get { return _raceShowError; } set { SetProperty(ref _raceShowError, value); } }

        string _runnerErrorMessage;
        public string RunnerErrorMessage { get { return _runnerErrorMessage; } set { SetProperty(ref _runnerErrorMessage, value); } }

        bool _runnerShowError;
        public bool RunnerShowError { get { return _runnerShowError; } set { SetProperty(ref _runnerShowError, value); } }

        string _resultErrorMessage;
        public string ResultErrorMessage { get { return _resultErrorMessage; } set { SetProperty(ref _resultErrorMessage, value); } }

        bool _resultShowError;
        public bool ResultShowError { get { return _resultShowError; } set { SetProperty(ref _resultShowError, value); } }

        public ResultsViewModel()
        {
            // Services are looked up once through the Xamarin.Forms DependencyService.
            _resultService = DependencyService.Get<IResultService>();
            _userService = DependencyService.Get<IUserService>();
            Database = new DralelorDatabase();
            // If the current year is Y, the list runs from Y-5 to Y+4; the search page keeps those
            // up to Y.
            for (var year = DateTime.Now.AddYears(-5).Year; year < DateTime.Now.AddYears(5).Year; year++)
            {
                YearList.Add(year);
            }
            // A log out leaves nobody's results on the list.
            MessagingCenter.Subscribe<Page>(this, "Logout", (sender) => MyResults.Clear());
        }

        /// <summary>
        /// Copies the current user's access token into both services; every loader and RemoveResult
        /// calls it right before asking the server, so the latest login is used.
        /// </summary>
        public void SetToken()
        {
            _resultService.SetToken(UserModel.Instance.User.AccessToken);
            _userService.SetToken(UserModel.Instance.User.AccessToken);
        }

        /// <summary>
        /// Each getter builds a new Command; its parameter, such as the 0 passed by RefreshRaces,
        /// is ignored, and the page comes from the lambda. FilterRacesResults starts again at page
        /// 0 like LoadRacesData.
        /// </summary>
        public Command LoadRacesData { get { return new Command(async () => await LoadRaces(0)); } }
        public Command FilterRacesResults { get { return new Command(async () => await LoadRaces(0)); } }
        /// <summary>
        /// Reads _racesPage when executed, so after pages 0 and 1 it asks for page 2.
        /// </summary>
        public Command NextPageRacesResults { get { return new Command(async () => await LoadRaces(_racesPage + 1)); } }
        public Command LoadRunnersData { get { return new Command(async () => await LoadRunners(0)); } }
        public Command NextPageRunnersResults { get { return new Command(async () => await LoadRunners(_runnersPage + 1)); } }
        public Command NextPageRunnersMyResults { get { return new Command(async () => await LoadMyResults(_myResultsPage + 1)); } }

        public void RefreshRaces()
        {
            LoadRacesData.Execute(0);
        }

        public void RefreshMyResults()
        {
            // The task is not awaited, so this returns when the load first waits on the server;
            // errors still land in ResultErrorMessage.
            LoadMyResults(0);
        }

        /// <summary>
        /// Page 0 replaces the list and a later page is appended. The page number moves only when
        /// the reply arrives, so a failed or skipped call asks for the same page again.
        /// </summary>
        async Task LoadRaces(int page)
        {
            // A call made while a race load runs returns at once, so the request is dropped rather
            // than queued.
            if (IsBusy)
                return;
            IsBusy = true;
            RaceShowError = false;
            try
            {
                SetToken();
                IEnumerable<RaceModel> races;
                // The filter wins over the typed name, and the typed name wins over the unfiltered
                // list of every race with results.
                if (Filter != null)
                {
                    // The typed name travels inside the advanced filter.
                    Filter.Name = Name;
                    FilterSearch = true;
                    // The filter text is built inside the try, so a Month that Int32.Parse rejects
                    // ends in the NoData error.
                    FilterText = LoadFilterTextWord();
                    races = await _resultService.GetRaceResultsFiltredByText<IEnumerable<RaceModel>>(page, Filter);
                }
                else if (!String.IsNullOrEmpty(Name))
                {
                    races = await _resultService.SearchResultByText<IEnumerable<RaceModel>>(page, Name);
                }
                else
                {
                    races = await _resultService.GetAllRacesResults<IEnumerable<RaceModel>>(page);
                }
                if (races != null)
                {
                    // Example: pages 0 and 1 loaded leave _racesPage at 1; if page 2 then fails,
                    // it stays 1 and the next tap asks for 2 again.
                    _racesPage = page;
                    if (page == 0)
                        Races.Clear();
                    foreach (var item in races)
                        Races.Add(item);
                    // A page of fewer than 20 is the last one.
                    LoadMoreRacesVisibility = races.Count() >= 20;
                    // Checked on the whole list, not on the page, so an empty later page does not
                    // show the message while earlier races are listed.
                    if (Races.Count == 0)
                    {
                        RaceErrorMessage = Properties.Resources.NoRaces;
                        RaceShowError = true;
                    }
                }
            }
            catch (Exception)
            {
                RaceErrorMessage = Properties.Resources.NoData;
                RaceShowError = true;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Results whose runner name holds RunnerSearchBar; with no name, all results.
        /// </summary>
        async Task LoadRunners(int page)
        {
            // Separate busy flag: a runner search may run while races or the user's results load.
            if (IsBusyResultsRunners)
                return;
            IsBusyResultsRunners = true;
            RunnerShowError = false;
            try
            {
                SetToken();
                var results = String.IsNullOrEmpty(RunnerSearchBar)
                    ? await _resultService.GetAllResults<IEnumerable<ResultModel>>(page)
                    : await _resultService.SearchResults<IEnumerable<ResultModel>>(RunnerSearchBar, page);
                if (results != null)
                {
                    _runnersPage = page;
                    if (page == 0)
                        Runners.Clear();
                    foreach (var item in results)
                        Runners.Add(item);
                    LoadMoreRunnersVisibility = results.Count() >= 20;
                    if (Runners.Count == 0)
                    {
                        RunnerErrorMessage = Properties.Resources.NoRunnersFilter;
                        RunnerShowError = true;
                    }
                }
            }
            catch (Exception)
            {
                RunnerErrorMessage = Properties.Resources.NoData;
                RunnerShowError = true;
            }
            finally
            {
                IsBusyResultsRunners = false;
            }
        }

        /// <summary>
        /// Pages through the user's own results from _userService, with the same replace-or-append
        /// and last-page rules as LoadRaces.
        /// </summary>
        async Task LoadMyResults(int page)
        {
            if (IsBusyMyResults)
                return;
            IsBusyMyResults = true;
            ResultShowError = false;
            try
            {
                SetToken();
                var results = await _userService.GetMyResults<IEnumerable<ResultModel>>(page);
                if (results != null)
                {
                    _myResultsPage = page;
                    if (page == 0)
                        MyResults.Clear();
                    foreach (var item in results)
                        MyResults.Add(item);
                    LoadMoreMyResultsVisibility = results.Count() >= 20;
                    if (MyResults.Count == 0)
                    {
                        ResultErrorMessage = Properties.Resources.NoMyResults;
                        ResultShowError = true;
                    }
                }
            }
            catch (Exception)
            {
                ResultErrorMessage = Properties.Resources.NoData;
                ResultShowError = true;
            }
            finally
            {
                IsBusyMyResults = false;
            }
        }

        /// <summary>
        /// Removes the result from the user's results on the server, then from the list.
        /// </summary>
        public async Task RemoveResult(int clasificationId)
        {
            // Unlike the loaders this uses no busy flag, so it can run while MyResults is loading.
            ResultShowError = false;
            try
            {
                SetToken();
                // A false reply is turned into an exception so it reaches the same NoRemoveResult
                // message as a failed call.
                if (!await _userService.RemoveResult(clasificationId))
                    throw new InvalidOperationException();
                // If no listed result has that id, FirstOrDefault gives null and nothing is
                // removed.
                MyResults.Remove(MyResults.FirstOrDefault(r => r.ClasificationId == clasificationId));
                if (MyResults.Count == 0)
                {
                    ResultErrorMessage = Properties.Resources.NoMyResults;
                    ResultShowError = true;
                }
            }
            catch (Exception)
            {
                ResultErrorMessage = Properties.Resources.NoRemoveResult;
                ResultShowError = true;
            }
        }

        /// <summary>
        /// A result the detail page has added to the user's results on the server.
        /// </summary>
        public void AddToMyResults(ResultModel result)
        {
            // Inserted at the top without asking the server; hiding the error drops an empty-list
            // message now that the list has an entry.
            MyResults.Insert(0, result);
            ResultShowError = false;
        }

        /// <summary>
        /// Shares and posts a result as its detail page does. Kept in a field, so the answer of
        /// Facebook still finds it.
        /// </summary>
        readonly ResultRunnerDetailViewModel _resultDetail = new ResultRunnerDetailViewModel();

        /// <summary>
        /// Both methods set Result on the shared detail view model before acting, so each call
        /// replaces the result of the previous one.
        /// </summary>
        public void SharingOtherPlatforms(ResultModel result)
        {
            _resultDetail.Result = result;
            _resultDetail.Share();
        }

        public void PostOnFacebook(ResultModel result)
        {
            _resultDetail.Result = result;
            _resultDetail.PostOnFacebook();
        }

        /// <summary>
        /// Only clears the filter state; the race list changes on the next LoadRaces, which then
        /// searches by name or lists all races.
        /// </summary>
        public void CancelarFiltradoRace()
        {
            Filter = null;
            FilterText = "";
            FilterSearch = false;
        }

        /// <summary>
        /// The filter's values joined by bars, cut to 35 characters.
        /// </summary>
        string LoadFilterTextWord()
        {
            // Empty values are dropped by the Where below; Type and Month are looked up in Data's
            // tables, Month after parsing it as an integer.
            var words = new[]
            {
                Filter.Country, Filter.Region, Filter.Province,
                String.IsNullOrEmpty(Filter.Type) ? null : Data.Type[Filter.Type],
                Filter.MinDistance > 0 ? Filter.MinDistance.ToString() : null,
                Filter.MaxDistance > 0 ? Filter.MaxDistance.ToString() : null,
                Filter.Year,
                String.IsNullOrEmpty(Filter.Month) ? null : Data.month[Int32.Parse(Filter.Month)]
            };
            var text = String.Join(Properties.Resources.BarSpaced, words.Where(w => !String.IsNullOrEmpty(w)));
            // Example: a 40-character text keeps its first 32 characters followed by SPoints; a
            // text of exactly 35 is returned whole.
            return text.Length > 35 ? text.Substring(0, 32) + Properties.Resources.SPoints : text;
        }
    }
}

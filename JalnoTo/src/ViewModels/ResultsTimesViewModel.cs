using Dralelor.Core.Interfaces;
using JalnoTo.Helpers.Styles;
using JalnoTo.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalnoTo.ViewModels
{
    /// <summary>
    /// One race's classification (paged by 20), its statistics, and the years of its editions;
    /// picking another year shows that edition.
    /// </summary>
    public class ResultsTimesViewModel : BaseViewModel
    {
        /// <summary>
        /// Number of time bands asked for the statistics chart.
        /// </summary>
        const int MaxDetails = 5;

        readonly IResultService _restService;
        List<RaceModel> _editions;
        int _currentPage;
        bool _loadMoreVisibility;

        public ResultsTimesViewModel()
        {
            _restService = DependencyService.Get<IResultService>();
        }

        RaceModel _race;
        /// <summary>
        /// Setting a race loads its results and statistics.
        /// </summary>
        public RaceModel Race
        {
            get { return _race; }
            set { SetProperty(ref _race, value); LoadData.Execute(0); }
        }

        public ObservableCollection<ResultModel> ResultsTimes { get; } = new ObservableCollection<ResultModel>();

        List<int> _years;
        public List<int> Years { get { return _years; } set { SetProperty(ref _years, value); } }

        int? _selectedYear;
        /// <summary>
        /// Null until the editions are loaded.
        /// </summary>
        public int? SelectedYear
        {
            get { return _selectedYear; }
            set
            {
                SetProperty(ref _selectedYear, value);
                var edition = _editions?.FirstOrDefault(e => e.Date.Year == value);
                if (edition != null && edition.Id != Race.Id)
                    Race = edition;
            }
        }

        StatisticsModel _statistics = new StatisticsModel();
        public StatisticsModel Statistics { get { return _statistics; } set { SetProperty(ref _statistics, value); } }

        public Command LoadData { get { return new Command(async () => await LoadRace()); } }

        public Command NextPage
        {
            get
            {
                return new Command(async () =>
                {
                    if (!_loadMoreVisibility || IsBusy)
                        return;
                    IsBusy = true;
                    try
                    {
                        await LoadResults(_currentPage + 1);
                    }
                    catch (Exception)
                    {
                        MostrarError(Properties.Resources.NoData);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
        }

        async Task LoadRace()
        {
            EsconderError();
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                _restService.SetToken(UserModel.Instance.User.AccessToken);
                await LoadResults(0);
                var statistics = await _restService.GetStatistics<StatisticsModel>(Race.Id, MaxDetails);
                if (statistics != null)
                {
                    // Each band a lighter shade of the accent colour.
                    for (var i = 0; i < statistics.Details.Count; i++)
                        statistics.Details[i].Color = PrinotorBaseColors.Accent.WithLuminosity(0.3 + 0.5 * i / MaxDetails);
                    Statistics = statistics;
                }
                // The editions are the same for every year, so they are asked for once.
                if (_editions == null)
                {
                    _editions = await _restService.GetRaceEditions<List<RaceModel>>(Race.Id);
                    Years = _editions?.Select(e => e.Date.Year).ToList();
                }
                _selectedYear = Race.Date.Year;
                OnPropertyChanged(nameof(SelectedYear));
            }
            catch (Exception)
            {
                MostrarError(Properties.Resources.NoData);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Page 0 replaces the list and a later page is appended; a page of fewer than 20 is the last.
        /// </summary>
        async Task LoadResults(int page)
        {
            var results = await _restService.GetRaceResult<IEnumerable<ResultModel>>(Race.Id, page);
            if (results == null)
                return;
            _currentPage = page;
            if (page == 0)
                ResultsTimes.Clear();
            foreach (var item in results)
                ResultsTimes.Add(item);
            _loadMoreVisibility = results.Count() >= 20;
        }
    }
}

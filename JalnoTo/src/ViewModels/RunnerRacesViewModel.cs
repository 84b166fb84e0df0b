/*
 * Backs a runner's profile page. IdRunner identifies the runner for the result pages and the
 * friend calls, while Runner supplies the id and picture name for SetProfileImage. LoadData and
 * NextPage both go through LoadResults, which shares the base IsBusy flag and adds each page it
 * gets to RunnerResults; each server call is preceded by SetToken so it carries the current login.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dralelor.Core.Interfaces;
using JalnoTo.Helpers;
using JalnoTo.Models;
using JalnoTo.Properties;
using Xamarin.Forms;

namespace JalnoTo.ViewModels
{
    /// <summary>
    /// One runner's page: the picture, the results page by page, and following or unfollowing.
    /// </summary>
    public class RunnerRacesViewModel : BaseViewModel
    {
        private readonly IResultService _resultService;
        private readonly IUserService _userService;
        private readonly SourceFiles _images;

        /// <summary>
        /// Page index LoadResults asks for; LoadData sets it to 0 and NextPage raises it by one
        /// before the call.
        /// </summary>
        private int _currentPage;

        public RunnerRacesViewModel()
        {
            _resultService = DependencyService.Get<IResultService>();
            _userService = DependencyService.Get<IUserService>();
            _images = new SourceFiles();

            RunnerResults = new ObservableCollection<ResultModel>();
        }

        public RunnerModel Runner { get; set; }

        public int IdRunner { get; set; }

        private ImageSource _profilePicture;
        public ImageSource ProfilePicture
        {
            get { return _profilePicture; }
            set
            {
                _profilePicture = value;
                OnPropertyChanged("ProfilePicture");
            }
        }

        /// <summary>
        /// Runner must be set first, since its Id and Picture are read here.
        /// </summary>
        public void SetProfileImage()
        {
            ProfilePicture = _images.ProfileImage(Runner.Id, Runner.Picture);
        }

        private ObservableCollection<ResultModel> _runnerResults;
        public ObservableCollection<ResultModel> RunnerResults
        {
            get { return _runnerResults; }
            set
            {
                _runnerResults = value;
                OnPropertyChanged("RunnerResults");
            }
        }

        private bool _loadMoreVisibility;
        public bool LoadMoreVisibility
        {
            get { return _loadMoreVisibility; }
            set
            {
                _loadMoreVisibility = value;
                OnPropertyChanged("LoadMoreVisibility");
            }
        }

        /// <summary>
        /// Copies the current user's access token into both services right before each request.
        /// </summary>
        public void SetToken()
        {
            _resultService.SetToken(UserModel.Instance.User.AccessToken);
            _userService.SetToken(UserModel.Instance.User.AccessToken);
        }

        private Command _loadData;
        public Command LoadData
        {
            get
            {
                // Built once and cached, unlike NextPage, which builds a new Command on each get.
                return _loadData ?? (_loadData = new Command(async () =>
                {
                    _currentPage = 0;
                    await LoadResults();
                }));
            }
        }

        public Command NextPage
        {
            get
            {
                return new Command(async () =>
                {
                    // While a load runs nothing is asked, so no page is skipped.
                    if (IsBusy)
                        return;
                    _currentPage++;
                    await LoadResults();
                });
            }
        }

        private async Task LoadResults()
        {
            // The error is hidden before the busy check, so even a call that returns at once
            // clears it.
            EsconderError();

            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                SetToken();

                var items = await _resultService.GetRunnerResults<IEnumerable<ResultModel>>(IdRunner.ToString(), _currentPage);

                // A null reply returns from the try; finally still clears IsBusy, and
                // LoadMoreVisibility keeps its value.
                if (items == null) return;

                var modelItems = items.ToList();

                // A full page of 20 means another page may follow.
                LoadMoreVisibility = modelItems.Count >= 20;

                // Items are always appended; this method never clears RunnerResults.
                foreach (var item in modelItems)
                    RunnerResults.Add(item);
            }
            catch (Exception)
            {
                // A failed load hides the load-more control as well as showing NoData.
                LoadMoreVisibility = false;
                MostrarError(Resources.NoData);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sends a friend request; the runner becomes a friend once it is accepted.
        /// </summary>
        public async void AddFriend()
        {
            // async void: the try catches failures of the call so none escape to the caller.
            try
            {
                SetToken();
                await _userService.AddFriend(IdRunner);
            }
            catch (Exception)
            {
                MostrarError(Resources.NoData);
            }
        }

        public async void RemoveFriend()
        {
            try
            {
                SetToken();
                // A false reply and a thrown error end in the same NoData message.
                if (!await _userService.RemoveFriend(IdRunner))
                    MostrarError(Resources.NoData);
            }
            catch (Exception)
            {
                MostrarError(Resources.NoData);
            }
        }
    }
}

/*
 * Holds one race's comment thread for a page: LoadData reloads from page 0, NextPage appends the
 * following page, and AddComment posts NewComment and reloads. All three reach the server through
 * LoadComments, which shares the base IsBusy flag, so a call made while another load runs returns
 * without asking anything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dralelor.Core.Interfaces;
using JalnoTo.Models;
using Xamarin.Forms;

namespace JalnoTo.ViewModels
{
    /// <summary>
    /// The comments of one race (RaceId), loaded 20 a page from page 0, and the comment being
    /// written.
    /// </summary>
    public class RaceCommentViewModel : BaseViewModel
    {
        private readonly IRaceService _restService;
        /// <summary>
        /// Page index that LoadComments asks for; the commands move it before the call and the
        /// failure path moves it back.
        /// </summary>
        int _currentPage;
        string _newComment;
        bool _loadMoreVisibility;

        public RaceCommentViewModel()
        {
            _restService = DependencyService.Get<IRaceService>();
            Comments = new ObservableCollection<CommentModel>();
        }

        public int RaceId { get; set; }

        public ObservableCollection<CommentModel> Comments { get; }

        public string NewComment
        {
            get { return _newComment; }
            // Unlike SetProperty, this raises the change on every assignment, even of an equal
            // value.
            set { _newComment = value; OnPropertyChanged("NewComment"); }
        }

        /// <summary>
        /// False once a page comes back with fewer than 20 comments.
        /// </summary>
        public bool LoadMoreVisibility
        {
            get { return _loadMoreVisibility; }
            set { _loadMoreVisibility = value; OnPropertyChanged("LoadMoreVisibility"); }
        }

        Command _loadData;
        public Command LoadData
        {
            get
            {
                return _loadData ?? (_loadData = new Command(async () =>
                {
                    _currentPage = 0;
                    await LoadComments();
                }));
            }
        }

        Command _nextPage;
        public Command NextPage
        {
            get
            {
                return _nextPage ?? (_nextPage = new Command(async () =>
                {
                    // Example: with pages 0 and 1 shown, this asks for page 2; if that fails,
                    // LoadComments steps back to 1.
                    _currentPage++;
                    await LoadComments();
                }));
            }
        }

        /// <summary>
        /// Sends the comment with the user's token, then shows the list again from page 0.
        /// </summary>
        Command _addComment;
        public Command AddComment
        {
            get
            {
                return _addComment ?? (_addComment = new Command(async () =>
                {
                    EsconderError();
                    // An empty or blank comment is not sent.
                    if (String.IsNullOrWhiteSpace(NewComment))
                        return;
                    try
                    {
                        // The token is read from the user at send time, so the current login is
                        // used.
                        _restService.SetToken(UserModel.Instance.User.AccessToken);
                        await _restService.AddComments<CommentModel>(NewComment, RaceId);
                        // Reached only when the send succeeds; a failing send jumps to the catch,
                        // so the typed text stays and no reload happens.
                        NewComment = "";
                    }
                    catch (Exception)
                    {
                        MostrarError(Properties.Resources.NoData);
                        return;
                    }
                    _currentPage = 0;
                    await LoadComments();
                }));
            }
        }

        async Task LoadComments()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                var comments = await _restService.GetComments<IEnumerable<CommentModel>>(RaceId, _currentPage);
                // A null reply changes nothing: the list and LoadMoreVisibility keep their values.
                if (comments != null)
                {
                    // Page 0 replaces the list; any later page is appended to it.
                    if (_currentPage == 0)
                        Comments.Clear();
                    foreach (var comment in comments)
                        Comments.Add(comment);
                    // Example: a page of 20 keeps the load-more control on; a page of 7 hides it.
                    LoadMoreVisibility = comments.Count() >= 20;
                }
            }
            catch (Exception)
            {
                // The page is stepped back so the next request asks for the same page again.
                if (_currentPage > 0)
                    _currentPage--;
                MostrarError(Properties.Resources.NoData);
            }
            finally
            {
                // Cleared in finally so a failed load still lets the next command run.
                IsBusy = false;
            }
        }
    }
}

/*
 * Backs a list of friend-request notifications for the signed-in user. LoadData and NextPage both
 * clear Notifications and then call LoadNotifications. LoadNotifications sets the access token on
 * the user service, fetches the requests, fills in the type, description and picture path of each
 * one, and adds them to the list. NoNotifications becomes true when a load or a repaint leaves the
 * list empty, and IsBusy stops a second load from starting while one runs. DeletePetition removes
 * one entry and, on Android, rebuilds the list through RepaintList.
 */
using Xamarin.Forms;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using JalnoTo.Models;
using JalnoTo.Views;
using System.Collections.Generic;
using Dralelor.Core.Interfaces;
using JalnoTo.Helpers;
using System.Linq;
using JalnoTo.Properties;

namespace JalnoTo.ViewModels
{
    public class NotificationsViewModel : BaseViewModel
    {
        readonly IUserService _restUserService;

        private bool _loadMoreVisibility;
        public bool LoadMoreVisibility
        {
            get { return _loadMoreVisibility; }
            set { _loadMoreVisibility = value; OnPropertyChanged("LoadMoreVisibility"); }
        }

        private bool _noNotifications;
        /// <summary>
        /// Empty-list flag: cleared at the start of each load and each repaint, and set again only
        /// if the list ends up with no items.
        /// </summary>
        public bool NoNotifications
        {
            get { return _noNotifications; }
            set
            {
                _noNotifications = value; OnPropertyChanged("NoNotifications");
            }
        }

        private ObservableCollection<NotificationsModel> _notifications;
        public ObservableCollection<NotificationsModel> Notifications
        {
            get { return _notifications; }
            set { _notifications = value; OnPropertyChanged("Notifications"); }
        }

        public NotificationsViewModel()
        {
            Notifications = new ObservableCollection<NotificationsModel>();
            _restUserService = DependencyService.Get<IUserService>();

            LoadMoreVisibility = false;
            NoNotifications = false;
        }

        public void SetToken()
        {
            _restUserService.SetToken(UserModel.Instance.User.AccessToken);
        }

        /// <summary>
        /// A new Command is built on every read. It advances the page counter before loading; the
        /// server sends the whole list whatever the page, so it replaces the one shown.
        /// </summary>
        public Command NextPage
        {
            get
            {
                return new Command(async () =>
                {
                    _currentPage++;
                    _notifications.Clear();
                    await LoadNotifications();
                });
            }
        }

        private Command _loadData;
        /// <summary>
        /// Built once and cached so bindings keep one instance; it hides the base class member of
        /// the same name and resets the page counter to 0 before loading.
        /// </summary>
        public new Command LoadData
        {
            get
            {
                return _loadData ?? (_loadData = new Command(async () =>
                {
                    _currentPage = 0;
                    _notifications.Clear();
                    await LoadNotifications();
                }));
            }
        }
     
        /// <summary>
        /// Page counter: LoadData sets it to 0 and NextPage adds one, but LoadNotifications does
        /// not pass it to the service.
        /// </summary>
        public int _currentPage { get; set; }
        private async Task LoadNotifications()
        {
            // Any earlier error is hidden and the empty flag is cleared before the busy check, so
            // both happen even when the call then returns early.
            EsconderError();
            NoNotifications = false;
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                SetToken();
                IEnumerable<NotificationsModel> result = await _restUserService.GetFriendNotifications<IEnumerable<NotificationsModel>>();

                foreach (var petition in result)
                {
                    petition.Type = NotificationType.Friend;

                    petition.Description = Resources.NotificationDescriptionFriendship;

                    string img;
                    // The picture path is built from the Id and the Picture value, so Id 42 with
                    // Picture "jpg" gives a file named 42.jpg under the image folder. A null or
                    // empty Picture falls back to blank.png, and Picture is overwritten with the
                    // full path.
                    if (!string.IsNullOrEmpty(petition.Picture) && petition.Type == NotificationType.Friend)
                    {
                        img = "http://www.images.example/img/img_runn/" + petition.Id + "." + petition.Picture;
                    }
                    else 
                    {
                        img = "http://www.images.example/img/img_runn/blank.png";
                    }

                    petition.Picture = img;

                    Notifications.Add(petition);
                }
                if (Notifications.Count == 0)
                {
                    NoNotifications = true;
                }
            }
            catch (Exception)
            {
                // A failure in the token setup, the fetch or the loop ends here, and the NoData
                // resource is passed to MostrarError; items added before the failure stay in the
                // list.
                IsBusy = false;
                MostrarError(Resources.NoData);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void friendshipModify(NotificationsModel petition)
        {
        }

        /// <summary>
        /// Matches by Id rather than by reference, so a separate copy of the model still finds its
        /// entry. When nothing matches, Remove gets null and the list is left unchanged.
        /// </summary>
        public void DeletePetition(NotificationsModel args)
        {
            var item = Notifications.FirstOrDefault(x => x.Id == args.Id);
            Notifications.Remove(item);

            Device.OnPlatform(Android: () =>
            {
                RepaintList();
            });
        }

        /// <summary>
        /// Copies the items to a temporary list, clears the collection and adds them back in the
        /// same order, so bound views get a reset followed by one add per item. NoNotifications is
        /// then set from the final count.
        /// </summary>
        public void RepaintList()
        {
            NoNotifications = false;
            var list = new List<NotificationsModel>();
            foreach (NotificationsModel notification in this.Notifications)
            {
                list.Add(notification);
            }
            this.Notifications.Clear();
            foreach (NotificationsModel notification in list)
            {
                this.Notifications.Add(notification);
            }
            if (this.Notifications.Count == 0)
            {
                NoNotifications = true;
            }
        }
    }
}

namespace JalnoTo.Models
{
    /// <summary>
    /// The one session of the app: the stored user, whether it is logged in and its Facebook
    /// account. User is never null.
    /// </summary>
    public class UserModel
    {
        public static UserModel Instance { get; } = new UserModel();

        private UserDataModel _user = new UserDataModel();

        public event ChangedEventHandler FacebookChanged;

        public UserDataModel User
        {
            get { return _user; }
            set { _user = value ?? new UserDataModel(); }
        }

        public bool IsLogin { get; set; }

        public string UserName
        {
            get { return User.Name; }
            set { User.Name = value; }
        }

        public string Email
        {
            get { return User.Email; }
            set { User.Email = value; }
        }

        public string FacebookID { get; set; }

        /// <summary>
        /// Every assignment raises FacebookChanged, an empty token too: that is how a cancelled
        /// sign-in is told.
        /// </summary>
        public string FacebookToken
        {
            get { return User.FacebookToken; }
            set
            {
                User.FacebookToken = value;
                FacebookChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public void CloseSession()
        {
            User = new UserDataModel();
            FacebookID = null;
            IsLogin = false;
        }
    }
}

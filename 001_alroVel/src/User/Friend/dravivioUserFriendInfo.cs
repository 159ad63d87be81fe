namespace alroVel.User.Friend
{
    /// <summary>
    /// Class UserFriendInfo
    /// </summary>
    public class dravivioUserFriendInfo : dravivioPropertyChangeNotificator
    {

        /// <summary>
        /// Empty constructor
        /// </summary>       
        public dravivioUserFriendInfo()
        {
        }

        /// <summary>
        /// Gets or sets the avatar URL.
        /// </summary>
        /// <value>
        /// The avatar URL.
        /// </value>
        public string AvatarURL
        {
            get
            {
                return _avatarURL;
            }
            set
            {
                // Every set raises PropertyChanged, even when the value is the same.
                _avatarURL = value;
                OnPropertyChanged("AvatarURL");
            }
        }

        /// <summary>
        /// Gets or sets the country code.
        /// </summary>
        /// <value>
        /// The country code.
        /// </value>
        public string CountryCode
        {
            get
            {
                return _countryCode;
            }
            set
            {
                _countryCode = value;
                OnPropertyChanged("CountryCode");
            }
        }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
                OnPropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Gets or sets the identifier of the user.
        /// </summary>
        /// <value> The identifier of the user.</value>
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        /// <summary>
        /// Gets or sets the name of the career level.
        /// </summary>
        /// <value>
        /// The name of the career level.
        /// </value>
        public string CareerLevelName
        {
            get
            {
                return _careerLevelName;
            }
            set
            {
                _careerLevelName = value;
                OnPropertyChanged("CareerLevelName");
            }
        }
        #region private backing variables
        /// <summary>
        /// Stays 0 when the server omits userid, so friends without an ID all match each other in
        /// the synchronizer.
        /// </summary>
        private int _id;
        private string _userName = null;
        private string _countryCode = null;
        private string _avatarURL = null;
        private string _careerLevelName = null;

        #endregion

    }
}

/*
 * Holds the user name, password and display name for one cloud connection type. On Confirm it
 * publishes them on the UI thread as a LoginDialogConfirmMessage for whichever subscriber performs
 * the login. The password arrives from the view's PasswordChanged handler, not through binding.
 * The message copies the values at the moment Confirm runs, so later edits in the dialog do not
 * change a message that was already sent.
 */
using Caliburn.Micro;
using alroVel.User.Social;

namespace EvriNia.Settings {
    public class CloudDialogViewModel : SubscribedViewModelBase
    {
        private string _password;
        private string _username;
		private string _cloudName;

		/// <summary>
		/// Set once in the constructor and sent unchanged with every confirmation.
		/// </summary>
		private readonly dravivioUserSocialConnectionType connectionType;

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                NotifyOfPropertyChange(() => Password);
            }
        }

        public string UserName
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
                NotifyOfPropertyChange(() => UserName);
            }
        }

		public string CloudName 
		{
			get { return _cloudName; }
			set
			{
				_cloudName = value;
				NotifyOfPropertyChange(() => CloudName);
			}
		}

        public CloudDialogViewModel(dravivioUserSocialConnectionType connectionType)
        {
			this.connectionType = connectionType;
			// Connection types other than these leave CloudName null.
			switch (connectionType) 
			{
				case dravivioUserSocialConnectionType.TrainingPeaks:
					CloudName = "TrainingPeaks";
					break;
				case dravivioUserSocialConnectionType.RideWithGPS:
					CloudName = "RideWithGPS";
					break;
				case dravivioUserSocialConnectionType.Selfloops:
					CloudName = "Selfloops";
					break;
			}
        }

        public void Confirm()
        {			
			// _messenger comes from the base class. UserName and Password are sent as they stand,
			// so either can be null if the user never typed into it.
			_messenger.PublishOnUIThread(new LoginDialogConfirmMessage(connectionType, UserName, Password));
        }
    }

	/// <summary>
	/// Immutable payload: the private setters keep subscribers from changing the connection type or
	/// credentials they receive.
	/// </summary>
	public class LoginDialogConfirmMessage
	{
		public dravivioUserSocialConnectionType ConnectionType { get; private set; }
		public string UserName { get; private set; }
		public string Password{ get; private set; }

		public LoginDialogConfirmMessage(dravivioUserSocialConnectionType connectionType, string username, string password)
		{
			this.ConnectionType = connectionType;
			this.UserName = username;
			this.Password = password;
		}
	}
 }

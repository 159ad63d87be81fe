/*
 * Provides a control that connects or disconnects a social site account for the logged-in user,
 * either through an embedded web browser or through a user name and password form. It subscribes
 * to the user's social connection manager and shows its phase in the status label and in what the
 * browser and form display. It passes the manager's success and failure on as its own onSuccess
 * and onFail events. Callers start with BeginConnectToSocial or BeginDisConnectToSocial and can
 * stop with CancelConnectOrDisconnect. Without a social manager, no handlers are attached and the
 * public methods return false or do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Caliburn.Micro;
using EvriNia.Main;
using alroVel.User.Social;
using alroVel.User;

namespace EvriNia
{
    /// <summary>
    /// Interaction logic for SocialConnector.xaml
    /// </summary>
    public partial class SocialConnector : UserControl
    {
        private readonly dravivioUsersManager usersManager;
        private readonly dravivioUserSocialConnectionManager socialManager;

        public event EventHandler onSuccess;
        public event EventHandler onFail;

        public SocialConnector()
        {
            InitializeComponent();            

            usersManager = IoC.Get<dravivioUsersManager>();
            socialManager = usersManager.LoggedUserSocialManager;

            // With no manager, no handlers are attached and the first phase refresh is skipped.
            // The control then keeps the visibility set in its XAML.
            if (socialManager == null)
            {
                return;
            }

            socialManager.SocialConnectionFailed += new dravivioUserSocialConnectionManager.dravivioUserSocialConnectionManagerAction(LoggedUserSocialManager_SocialConnectionFailed);
            socialManager.SocialConnectionPhaseChanged += new dravivioUserSocialConnectionManager.dravivioUserSocialConnectionManagerAction(LoggedUserSocialManager_SocialConnectionPhaseChanged);
            socialManager.SocialConnectionSucceeed += new dravivioUserSocialConnectionManager.dravivioUserSocialConnectionManagerAction(LoggedUserSocialManager_SocialConnectionSucceeed);
            
            socialManager.SocialDisconnectionFailed += new dravivioUserSocialConnectionManager.dravivioUserSocialConnectionManagerAction(LoggedUserSocialManager_SocialDisconnectionFailed);
            socialManager.SocialDisconnectionSucceeed += new dravivioUserSocialConnectionManager.dravivioUserSocialConnectionManagerAction(LoggedUserSocialManager_SocialDisconnectionSucceeed);
            
            // The target URI of each navigation in the embedded browser is passed to the manager
            // through SocialWebBrowserUrlChanged.
            web.Navigating += new NavigatingCancelEventHandler(web_Navigating);            

            // Called once directly so the UI matches the manager's current phase before any change
            // event arrives.
            LoggedUserSocialManager_SocialConnectionPhaseChanged(socialManager);
        }

        public bool ConnectingInProgress
        {
            get
            {
                if (socialManager == null)
                {
                    return false;
                }

                // Any phase other than None counts as in progress, including WebPhase while the
                // browser page is showing.
                return socialManager.SocialConnectionPhase != dravivioUserSocialConnectionPhase.None;
            }
        }

        private void web_Navigating(object sender, NavigatingCancelEventArgs e)
        {
           socialManager.SocialWebBrowserUrlChanged(e.Uri);
        }

        private void LoggedUserSocialManager_SocialDisconnectionSucceeed(dravivioUserSocialConnectionManager manager)
        {
            if (onSuccess != null)
            {
                // Successful connects and disconnects both raise this same event. The sender is
                // this control and the event args are null.
                onSuccess(this, null);
            }
        }

        private void LoggedUserSocialManager_SocialDisconnectionFailed(dravivioUserSocialConnectionManager manager)
        {
            // Connect failures, disconnect failures and a rejected credential start in
            // btnActivate_Click all raise onFail.
            if (onFail != null)
            {
                onFail(this, null);
            }
        }

        private void LoggedUserSocialManager_SocialConnectionSucceeed(dravivioUserSocialConnectionManager manager)
        {
            if (onSuccess != null)
            {
                onSuccess(this, null);
            }
        }

        public void CancelConnectOrDisconnect()
        {
            if (socialManager == null)
            {
                return;
            }

            socialManager.CancelSocialSiteConnection();
        }

        private void LoggedUserSocialManager_SocialConnectionPhaseChanged(dravivioUserSocialConnectionManager manager)
        {
            // The credential form is hidden on every phase change, and only BeginConnectToSocial
            // shows it again. A phase not listed below hides only the form and leaves the label
            // and browser as they were.
            btnActivate.Visibility = txtPassword.Visibility = txtUserName.Visibility = lbPassword.Visibility = lbUserName.Visibility = Visibility.Hidden;          

            switch (manager.SocialConnectionPhase)
            {
                case dravivioUserSocialConnectionPhase.None :
                    lbStatus.Content = "";
                    web.Visibility = Visibility.Hidden;
                    break;

                case dravivioUserSocialConnectionPhase.Initialization:                    
                case dravivioUserSocialConnectionPhase.Connecting:
                    lbStatus.Content = "Connecting in progress, please wait";
                    web.Visibility = Visibility.Hidden;
                    break;

                case dravivioUserSocialConnectionPhase.DisConnecting:
                    lbStatus.Content = "Disconection in progress, please wait";
                    web.Visibility = Visibility.Hidden;
                    break;

                case dravivioUserSocialConnectionPhase.WebPhase:                    
                    // The Uri constructor throws if SocialConnectionWebURL is not a valid absolute
                    // URI string.
                    web.Navigate(new Uri(socialManager.SocialConnectionWebURL));
                    lbStatus.Content = "please log in on web page of social site";
                    web.Visibility = Visibility.Visible;
                    break;                
            }
        }
        
        
        
        private void LoggedUserSocialManager_SocialConnectionFailed(dravivioUserSocialConnectionManager manager)
        {
            if (onFail != null)
            {
                onFail(this, null);
            }
        }

        /// <summary>
        /// Holds the site from the last Begin call, which btnActivate_Click then uses. It starts as
        /// Selfloops.
        /// </summary>
        dravivioUserSocialConnectionType socialType = dravivioUserSocialConnectionType.Selfloops;

        public bool BeginConnectToSocial(dravivioUserSocialConnectionType socialType)
        {
            if (socialManager == null)
            {
                return false;
            }

            // A site that is already connected returns false and nothing else happens.
            if (usersManager.LoggedUser.SocialConnections.GetSocialConnectyByType(socialType).Connected)
            {
                return false;
            }

            this.socialType = socialType;

            // RideWithGPS and Selfloops need credentials. For them the form is shown and true is
            // returned before the manager is contacted, and the real request waits for
            // btnActivate_Click. Other sites go straight to the manager's web flow, and its result
            // is returned.
            if (socialType == dravivioUserSocialConnectionType.RideWithGPS || socialType == dravivioUserSocialConnectionType.Selfloops)
            {
                btnActivate.Visibility = txtPassword.Visibility = txtUserName.Visibility = lbPassword.Visibility = lbUserName.Visibility = Visibility.Visible;
                lbStatus.Content = "Please fill in user name and password for given social site";
                return true;
            }

            return socialManager.BeginConnectUsingWeb(socialType);
        }

        public bool BeginDisConnectToSocial(dravivioUserSocialConnectionType socialType)
        {
            if (socialManager == null)
            {
                return false;
            }

            // This mirrors the connect check: trying to disconnect a site that is not connected
            // returns false and does nothing.
            if (!usersManager.LoggedUser.SocialConnections.GetSocialConnectyByType(socialType).Connected)
            {
                return false;
            }

            this.socialType = socialType;

            return socialManager.BeginDisconnect(socialType);
        }
        
        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            // If the start returns false, the UI is redrawn for the current phase and onFail is
            // raised at once. If it returns true, the manager's events later report the outcome.
            if (!socialManager.BeginConnectUsingUserNameAndPassword(socialType, txtUserName.Text, txtPassword.Text)) 
            {
                LoggedUserSocialManager_SocialConnectionPhaseChanged(socialManager);

                if (onFail != null)
                {
                    onFail(this, null);
                }             
            }
        }
    }
}

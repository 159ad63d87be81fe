/*
 * Drives a settings page for linking the logged-in user's account to external services and for
 * unlinking it. Toggle switches call ConnectionChecked or ConnectionUnchecked, and those calls
 * start the work in a connection manager, either through an in-app browser or through a
 * username/password dialog whose confirmation comes back through Handle. The manager reports its
 * phase, success and failure through events. The handlers for those events show or hide the
 * progress indicator and the browser window, post notifications, and reload the nine boolean
 * properties from the user's connection list through RefreshAll. Loaded and Unloaded must be
 * called in pairs, because they attach and detach every one of those event handlers.
 */
using System;
using Caliburn.Micro;
using EvriNia.Main;
using CefSharp;
using alroVel.User;
using EvriNia.Controls;
using alroVel.User.Social;
using alroVel;
using log4net;

namespace EvriNia.Settings
{
    public class CloudViewModel : SubscribedViewModelBase, IHandle<LoginDialogConfirmMessage>
    {
        #region SocialWebSite

        /// <summary>
        /// Each constant must equal the Name of its toggle button, because ConnectionChecked and
        /// ConnectionUnchecked choose the service by matching button.Name against these strings.
        /// </summary>
        public const string MAP_MY_RIDE = "MapMyRide";
        public const string STRAVA = "Strava";
        public const string RUNKEEPER = "RunKeeper";
        public const string TRAINING_PEAKS = "TrainingPeaks";
        public const string EMAIL = "Email";
        public const string FACEBOOK = "Facebook";
        public const string TWITTER = "Twitter";
        public const string RIDE_WITH_GPS = "RideWithGPS";
        public const string SELF_LOOPS = "SelfLoops";
        #endregion

        #region Properties

        /// <summary>
        /// Each of the nine properties mirrors the Connected flag of one service and is written
        /// only by RefreshAll. Its setter raises the change notification on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        private bool _socialFacebook = false;
        public bool SocialFacebook
        {
            get { return _socialFacebook; }
            set
            {
                _socialFacebook = value;
                NotifyOfPropertyChange("SocialFacebook");
            }
        }
        private bool _socialMapMyRide = false;
        public bool SocialMapMyRide
        {
            get { return _socialMapMyRide; }
            set
            {
                _socialMapMyRide = value;
                NotifyOfPropertyChange("SocialMapMyRide");
            }
        }
        private bool _socialStrava = false;
        public bool SocialStrava
        {
            get { return _socialStrava; }
            set
            {
                _socialStrava = value;
                NotifyOfPropertyChange("SocialStrava");
            }
        }
        private bool _socialRunKeeper = false;
        public bool SocialRunKeeper
        {
            get { return _socialRunKeeper; }
            set
            {
                _socialRunKeeper = value;
                NotifyOfPropertyChange("SocialRunKeeper");
            }
        }
        private bool _socialTrainingPeaks = false;
        public bool SocialTrainingPeaks
        {
            get { return _socialTrainingPeaks; }
            set
            {
                _socialTrainingPeaks = value;
                NotifyOfPropertyChange("SocialTrainingPeaks");
            }
        }
        private bool _socialEmail = false;
        public bool SocialEmail
        {
            get { return _socialEmail; }
            set
            {
                _socialEmail = value;
                NotifyOfPropertyChange("SocialEmail");
            }
        }
        private bool _socialTwitter = false;
        public bool SocialTwitter
        {
            get { return _socialTwitter; }
            set
            {
                _socialTwitter = value;
                NotifyOfPropertyChange("SocialTwitter");
            }
        }
        private bool _socialRideWithGPS = false;
        public bool SocialRideWithGPS
        {
            get { return _socialRideWithGPS; }
            set
            {
                _socialRideWithGPS = value;
                NotifyOfPropertyChange("SocialRideWithGPS");
            }
        }
        private bool _socialSelfloops = false;
        public bool SocialSelfLoops
        {
            get { return _socialSelfloops; }
            set
            {
                _socialSelfloops = value;
                NotifyOfPropertyChange("SocialSelfLoops");
            }
        }
        #endregion Properties

        #region Fields

        /// <summary>
        /// Holds the browser window only from the WebPhase until the None phase; outside that span
        /// it is null.
        /// </summary>
        private Main.WebControl web;
        /// <summary>
        /// Created on first use by OpenLoginDialog and then kept. Its Closing handler hides it
        /// instead of letting it close, so the same window is reused for later logins.
        /// </summary>
        private VTDialog dialog;
        private dravivioUser loggedUser;
        /// <summary>
        /// Built on the user's connection collection, so the results of its connects and
        /// disconnects show up in that collection, which RefreshAll then reads.
        /// </summary>
        private readonly dravivioUserSocialConnectionManager manager;

        private static log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
        #endregion Fields

        #region Constructor

        /// <summary>
        /// Needs a logged-in user, because loggedUser.SocialConnections is read here before
        /// RefreshAll seeds the toggles.
        /// </summary>
        public CloudViewModel()
            : base()
        {
            dravivioApplicationBackend backend = IoC.Get<dravivioApplicationBackend>();

            loggedUser = backend.LoggedUser;

            manager = new dravivioUserSocialConnectionManager(loggedUser.SocialConnections);
            RefreshAll();
        }
        #endregion Constructor

        #region Private Methods

        /// <summary>
        /// Each += added here has its matching -= in Unloaded. A second Loaded call without an
        /// Unloaded in between would attach every handler twice, so each event would, for example,
        /// run RefreshAll twice.
        /// </summary>
        public void Loaded()
        {
            manager.SocialConnectionPhaseChanged += manager_SocialConnectionPhaseChanged;
            manager.SocialConnectionSucceeed += manager_SocialConnectionSucceeed;
            manager.SocialConnectionFailed += manager_SocialConnectionFailed;
            manager.SocialDisconnectionSucceeed += manager_SocialDisconnectionSucceeed;
            manager.SocialDisconnectionFailed += manager_SocialDisconnectionFailed;
            loggedUser.SocialConnections.ItemChanged += SocialConnections_ItemChanged;
            loggedUser.SocialConnections.ItemAdded += SocialConnections_ItemAdded;
            loggedUser.SocialConnections.ItemRemoved += SocialConnections_ItemRemoved;
        }

        public void Unloaded()
        {
            manager.SocialConnectionPhaseChanged -= manager_SocialConnectionPhaseChanged;
            manager.SocialConnectionSucceeed -= manager_SocialConnectionSucceeed;
            manager.SocialConnectionFailed -= manager_SocialConnectionFailed;
            manager.SocialDisconnectionSucceeed -= manager_SocialDisconnectionSucceeed;
            manager.SocialDisconnectionFailed -= manager_SocialDisconnectionFailed;
            loggedUser.SocialConnections.ItemChanged -= SocialConnections_ItemChanged;
            loggedUser.SocialConnections.ItemAdded -= SocialConnections_ItemAdded;
            loggedUser.SocialConnections.ItemRemoved -= SocialConnections_ItemRemoved;
        }

        /// <summary>
        /// Seven services are linked through the browser flow that the manager starts. The other
        /// two open the credential dialog instead, and their connection starts later in Handle. A
        /// name that matches no constant does nothing.
        /// </summary>
        public void ConnectionChecked(VTToggleSwitchButton button)
        {
            switch (button.Name)
            {
                case MAP_MY_RIDE:
                    manager.BeginConnectUsingWeb(dravivioUserSocialConnectionType.MapMyRide);
                    break;

                case STRAVA:
                    manager.BeginConnectUsingWeb(dravivioUserSocialConnectionType.Strava);
                    break;

                case RUNKEEPER:
                    manager.BeginConnectUsingWeb(dravivioUserSocialConnectionType.RunKeeper);
                    break;

                case TRAINING_PEAKS:
                    manager.BeginConnectUsingWeb(dravivioUserSocialConnectionType.TrainingPeaks);
                    break;

                case EMAIL:
                    manager.BeginConnectUsingWeb(dravivioUserSocialConnectionType.Email);
                    break;

                case FACEBOOK:
                    manager.BeginConnectUsingWeb(dravivioUserSocialConnectionType.Facebook);
                    break;

                case TWITTER:
                    manager.BeginConnectUsingWeb(dravivioUserSocialConnectionType.Twitter);
                    break;

                case RIDE_WITH_GPS:
                    OpenLoginDialog(dravivioUserSocialConnectionType.RideWithGPS);
                    break;

                case SELF_LOOPS:
                    OpenLoginDialog(dravivioUserSocialConnectionType.Selfloops);
                    break;
            }
        }

        public void ConnectionUnchecked(VTToggleSwitchButton button)
        {
            // An uncheck made while the pointer is not over the switch is ignored. As a result,
            // only an uncheck the user makes with the pointer starts a disconnect.
            if (button.IsMouseOver == false)
                return;

            // Unlike connecting, every service disconnects the same way, through BeginDisconnect.
            switch (button.Name)
            {
                case MAP_MY_RIDE:
                    manager.BeginDisconnect(dravivioUserSocialConnectionType.MapMyRide);
                    break;

                case STRAVA:
                    manager.BeginDisconnect(dravivioUserSocialConnectionType.Strava);
                    break;

                case RUNKEEPER:
                    manager.BeginDisconnect(dravivioUserSocialConnectionType.RunKeeper);
                    break;

                case TRAINING_PEAKS:
                    manager.BeginDisconnect(dravivioUserSocialConnectionType.TrainingPeaks);
                    break;

                case EMAIL:
                    manager.BeginDisconnect(dravivioUserSocialConnectionType.Email);
                    break;

                case FACEBOOK:
                    manager.BeginDisconnect(dravivioUserSocialConnectionType.Facebook);
                    break;

                case TWITTER:
                    manager.BeginDisconnect(dravivioUserSocialConnectionType.Twitter);
                    break;

                case RIDE_WITH_GPS:
                    manager.BeginDisconnect(dravivioUserSocialConnectionType.RideWithGPS);
                    break;

                case SELF_LOOPS:
                    manager.BeginDisconnect(dravivioUserSocialConnectionType.Selfloops);
                    break;
            }
        }

        /// <summary>
        /// The first call builds the 450 by 300 window and shows it modally. Later calls only swap
        /// in a new view for the requested service and make the hidden window visible again.
        /// </summary>
        private void OpenLoginDialog(dravivioUserSocialConnectionType connectionType)
        {
            if (this.dialog == null)
            {
                this.dialog = new VTDialog();
                this.dialog.Closing += dialog_Closing;

                this.dialog.Width = 450;
                this.dialog.Height = 300;
                this.dialog.Content = new CloudDialogView(connectionType);

                this.dialog.ShowDialog();
            }
            else
            {
                this.dialog.Content = new CloudDialogView(connectionType);
                this.dialog.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Cancelling the close keeps the window object alive for reuse. CloseDialog's Close call
        /// also ends up here, so every close, whether by the user or by code, also reloads the
        /// toggles. This undoes a switch the user turned on but then abandoned.
        /// </summary>
        private void dialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (sender as VTDialog).Visibility = System.Windows.Visibility.Collapsed;
            e.Cancel = true;

            this.RefreshAll();
        }
        /// <summary>
        /// Failure and success both hide the progress indicator. They then reload the toggles, so
        /// the switch goes back to the state the connection list actually holds.
        /// </summary>
        private void manager_SocialDisconnectionFailed(dravivioUserSocialConnectionManager manager)
        {
            this._messenger.PublishOnUIThread(MainProgressMessage.Hide);
            this._messenger.PublishOnUIThread(NotificationMessage.Error(EvriNia.Resources.txtSocialConnectionRemoveError, null, false));
            this.RefreshAll();
        }

        private void manager_SocialDisconnectionSucceeed(dravivioUserSocialConnectionManager manager)
        {
            this._messenger.PublishOnUIThread(MainProgressMessage.Hide);
            this._messenger.PublishOnUIThread(NotificationMessage.Info(EvriNia.Resources.txtSocialConnectionRemoveSuccess, null, false));
            this.RefreshAll();
        }

        /// <summary>
        /// Unlike the disconnect handlers, this handler does not call RefreshAll directly. The
        /// toggles are reloaded through CloseDialog, which runs dialog_Closing, and through the
        /// collection's item events.
        /// </summary>
        private void manager_SocialConnectionFailed(dravivioUserSocialConnectionManager manager)
        {
            // The dialog is closed through Execute.OnUIThread, because the window can only be
            // touched on the UI thread while this event may come from elsewhere.
            Execute.OnUIThread(CloseDialog);
            this._messenger.PublishOnUIThread(MainProgressMessage.Hide);
            this._messenger.PublishOnUIThread(NotificationMessage.Error(EvriNia.Resources.txtSocialConnectionAddError, null, false));
        }

        private void manager_SocialConnectionSucceeed(dravivioUserSocialConnectionManager manager)
        {
            Execute.OnUIThread(CloseDialog);
            this._messenger.PublishOnUIThread(MainProgressMessage.Hide);
            this._messenger.PublishOnUIThread(NotificationMessage.Info(EvriNia.Resources.txtSocialConnectionAddSuccess, null, false));
        }

        /// <summary>
        /// Does nothing if no credential dialog was ever opened. Otherwise Close leads to
        /// dialog_Closing, which hides the window and refreshes the toggles.
        /// </summary>
        private void CloseDialog()
        {
            if (this.dialog != null)
                this.dialog.Close();
        }

        /// <summary>
        /// The manager reports from the threads its requests finish on; the windows are handled
        /// on the UI thread.
        /// </summary>
        private void manager_SocialConnectionPhaseChanged(dravivioUserSocialConnectionManager manager)
        {
            Execute.OnUIThread(() => ShowPhase(manager));
        }

        /// <summary>
        /// The progress indicator is hidden first, and only the phases that need it show it again.
        /// For example, moving from Connecting to None leaves it hidden, while moving from
        /// Initialization to Connecting shows it again.
        /// </summary>
        private void ShowPhase(dravivioUserSocialConnectionManager manager)
        {
            this._messenger.PublishOnUIThread(MainProgressMessage.Hide);

            dravivioUserSocialConnectionPhase phase = manager.SocialConnectionPhase;
            switch (phase)
            {
                // A phase not listed here changes nothing beyond the hide done above.
                default:
                    return;

                case dravivioUserSocialConnectionPhase.None:

                    // Closing the browser here raises OnDialogClosed. Because the phase is already
                    // None, web_OnDialogClosed does not cancel the connection.
                    if (this.web != null)
                    {
                        this.web.CloseDialog();
                        this.web = null;
                    }
                    break;

                case dravivioUserSocialConnectionPhase.Initialization:

                    this._messenger.PublishOnUIThread(MainProgressMessage.Show);
                    break;

                case dravivioUserSocialConnectionPhase.WebPhase:

                    // The URL comes from the manager. A value that is not a valid absolute URI
                    // makes the Uri constructor throw.
                    Uri url = new Uri(manager.SocialConnectionWebURL);

                    // Each WebPhase builds a new browser window and attaches handlers to it.
                    // web_Navigating stays attached for as long as that window object lives.
                    web = new Main.WebControl(true);
                    web.OnDialogClosed += web_OnDialogClosed;
                    web.Navigating += web_Navigating;
                    web.ShowDialog(url);
                    break;

                case dravivioUserSocialConnectionPhase.Connecting:

                    // The browser is only hidden, not closed, while the connection finishes. It is
                    // closed later when the phase returns to None.
                    if (this.web != null)
                        this.web.Visibility = System.Windows.Visibility.Hidden;

                    this._messenger.PublishOnUIThread(MainProgressMessage.Show);
                    break;

                case dravivioUserSocialConnectionPhase.DisConnecting:

                    this._messenger.PublishOnUIThread(MainProgressMessage.Show);
                    break;
            }
        }

        /// <summary>
        /// Only a close that happens during the WebPhase means the user left the browser before
        /// finishing, so only then is the connection cancelled and the toggles reloaded. A close
        /// made by ShowPhase in the None phase passes through without doing anything.
        /// </summary>
        private void web_OnDialogClosed()
        {
            if (manager.SocialConnectionPhase == dravivioUserSocialConnectionPhase.WebPhase)
            {
                this.manager.CancelSocialSiteConnection();

                this.RefreshAll();

                web.OnDialogClosed -= web_OnDialogClosed;
            }
        }

        void web_Navigating(object sender, FrameLoadStartEventArgs e)
        {
            // Only top-level page loads reach the manager. Frames loaded inside a page never
            // report their addresses as the browser's current URL.
            if (e.IsMainFrame == false)
                return;

            manager.SocialWebBrowserUrlChanged(new Uri(e.Url));
        }

        /// <summary>
        /// Reads each service's Connected flag in a fixed order. A NullReferenceException partway
        /// through stops the sequence there: the properties already assigned keep their new values
        /// and the rest keep their old ones. The exception is logged, not thrown.
        /// </summary>
        private void RefreshAll()
        {
            if (loggedUser == null)
                return;

            try
            {
                SocialStrava = loggedUser.SocialConnections.GetSocialConnectyByType(dravivioUserSocialConnectionType.Strava).Connected;
                SocialTrainingPeaks = loggedUser.SocialConnections.GetSocialConnectyByType(dravivioUserSocialConnectionType.TrainingPeaks).Connected;
                SocialTwitter = loggedUser.SocialConnections.GetSocialConnectyByType(dravivioUserSocialConnectionType.Twitter).Connected;
                SocialRunKeeper = loggedUser.SocialConnections.GetSocialConnectyByType(dravivioUserSocialConnectionType.RunKeeper).Connected;
                SocialSelfLoops = loggedUser.SocialConnections.GetSocialConnectyByType(dravivioUserSocialConnectionType.Selfloops).Connected;
                SocialRideWithGPS = loggedUser.SocialConnections.GetSocialConnectyByType(dravivioUserSocialConnectionType.RideWithGPS).Connected;
                SocialMapMyRide = loggedUser.SocialConnections.GetSocialConnectyByType(dravivioUserSocialConnectionType.MapMyRide).Connected;
                SocialFacebook = loggedUser.SocialConnections.GetSocialConnectyByType(dravivioUserSocialConnectionType.Facebook).Connected;
                SocialEmail = loggedUser.SocialConnections.GetSocialConnectyByType(dravivioUserSocialConnectionType.Email).Connected;
            }
            catch (NullReferenceException e)
            {
                log.ErrorFormat("An Exception occured in RefreshAll(), exception message: {0}", e.Message);
            }
        }

        /// <summary>
        /// The three collection events all trigger a full reload, so a connection added, removed or
        /// changed by the manager reaches the toggles even when no dialog is involved.
        /// </summary>
        private void SocialConnections_ItemRemoved(object sender, EventArgs e)
        {
            this.RefreshAll();
        }

        private void SocialConnections_ItemAdded(object sender, EventArgs e)
        {
            this.RefreshAll();
        }

        private void SocialConnections_ItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.RefreshAll();
        }

        #endregion Private Methods

        #region Interface IHandle<Login...

        /// <summary>
        /// Receives the credentials confirmed in the login dialog for the two services that use a
        /// username and password. It shows progress before starting, and the manager's later phase
        /// and result events take over from there.
        /// </summary>
        public void Handle(LoginDialogConfirmMessage message)
        {
            this._messenger.PublishOnUIThread(MainProgressMessage.Show);
            this.manager.BeginConnectUsingUserNameAndPassword(message.ConnectionType, message.UserName, message.Password);
        }
        #endregion Interface IHandle
    }
}

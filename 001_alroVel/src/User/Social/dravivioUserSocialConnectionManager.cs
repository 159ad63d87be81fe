/*
 * Runs the user-facing flows that link or unlink a service, one at a time, as a small state
 * machine driven by phase. A flow may start only in the None phase. The web flow goes to
 * Initialization, then WebPhase once the server returns an address, then Connecting after the
 * browser lands on a callback URL carrying the service's code or token. The e-mail and login flows
 * go from Initialization straight to the finish handler, and unlinking runs in DisConnecting.
 * Every end returns to None and raises the phase-changed event, followed by a success or failure
 * event.
 */
using alroVel.Api;
using System;

namespace alroVel.User.Social
{
    /// <summary>
    /// Spravce socialnich siti
    /// </summary>
    /// <remarks>kazdy list ma jedno okno!</remarks>
    public class dravivioUserSocialConnectionManager : dravivioEventRaiser
    {
        /// <summary>
        /// Entries in this list are updated when a flow succeeds, and its owner is the user the
        /// operations run for.
        /// </summary>
        dravivioUserSocialConnectionList socialList;

        public delegate void dravivioUserSocialConnectionManagerAction(dravivioUserSocialConnectionManager manager);

        /// <summary>
        /// Udalost pri uspesnem pripojeni
        /// </summary>
        dravivioWeakEvent<dravivioUserSocialConnectionManagerAction> _SocialConnectionSucceeed;
        public event dravivioUserSocialConnectionManagerAction SocialConnectionSucceeed
        {
            add { _SocialConnectionSucceeed += value; }
            remove { _SocialConnectionSucceeed -= value; }
        }

        /// <summary>
        /// Udalost pri selhani pripojeni
        /// </summary>
        dravivioWeakEvent<dravivioUserSocialConnectionManagerAction> _SocialConnectionFailed;
        public event dravivioUserSocialConnectionManagerAction SocialConnectionFailed
        {
            add { _SocialConnectionFailed += value; }
            remove { _SocialConnectionFailed -= value; }
        }
        
        /// <summary>
        /// Udalost pri zmene faze pripojeni
        /// </summary>
        dravivioWeakEvent<dravivioUserSocialConnectionManagerAction> _SocialConnectionPhaseChanged;
        public event dravivioUserSocialConnectionManagerAction SocialConnectionPhaseChanged
        {
            add { _SocialConnectionPhaseChanged += value; }
            remove { _SocialConnectionPhaseChanged -= value; }
        }

        /// <summary>
        /// Udalost pri uspesnem odpojeni
        /// </summary>
        dravivioWeakEvent<dravivioUserSocialConnectionManagerAction> _SocialDisconnectionSucceeed;
        public event dravivioUserSocialConnectionManagerAction SocialDisconnectionSucceeed
        {
            add { _SocialDisconnectionSucceeed += value; }
            remove { _SocialDisconnectionSucceeed -= value; }
        }

        /// <summary>
        /// Udalost pri selhani odpojeni
        /// </summary>
        dravivioWeakEvent<dravivioUserSocialConnectionManagerAction> _SocialDisconnectionFailed;
        public event dravivioUserSocialConnectionManagerAction SocialDisconnectionFailed
        {
            add { _SocialDisconnectionFailed += value; }
            remove { _SocialDisconnectionFailed -= value; }
        }

        /// <summary>
        /// URL z ktere se da otezera okno, ktere pri navratu bude mit data token a verrifier    
        /// </summary>
        public string SocialConnectionWebURL
        {
            // Set from the connect operation's result on entering WebPhase. It is not cleared when
            // the flow ends, so it keeps the last address.
            get { return socialURL; }
        }

        /// <summary>
        /// Aktualni faze
        /// </summary>
        public dravivioUserSocialConnectionPhase SocialConnectionPhase
        {
            get { return phase; }

        }

        /// <summary>
        /// Pokud sociali webovy prohlizec byl povesno na urs, preklopi se do dalsi faze.
        /// </summary>
        /// <param name="url"></param>
        public void SocialWebBrowserUrlChanged(Uri url)
        {
            // Acts only in WebPhase. Navigations in any other phase, or to a host without the
            // fixed marker substring, are ignored and the phase does not change.
            if (phase != dravivioUserSocialConnectionPhase.WebPhase)
                return;

            if (!url.Host.ToLower().Contains("evrinia"))
            {
                return;
            }

            var query = System.Web.HttpUtility.ParseQueryString(url.Query);

            // Code-based services need only a "code" query value, which is sent as the token with
            // no verifier. Twitter needs both "oauth_token" and "oauth_verifier". When a value is
            // missing the method returns and the phase stays WebPhase, so a later navigation can
            // still complete the flow. For example, a Strava callback with "?code=abc" starts an
            // activation with token "abc".
            switch (this.socialType)
            {
                case dravivioUserSocialConnectionType.Facebook:
                case dravivioUserSocialConnectionType.MapMyRide:
                case dravivioUserSocialConnectionType.Strava:
                case dravivioUserSocialConnectionType.RunKeeper:
                case dravivioUserSocialConnectionType.TrainingPeaks:
                    var codeStr = query["code"];

                    if (codeStr == null)
                        return;

                    opActivate = new dravivioApiOperationSocialActivation(this.User, this.socialType, codeStr, null);
                    break;

                case dravivioUserSocialConnectionType.Twitter:
                    var tokenStr = query["oauth_token"];
                    var verifierStr = query["oauth_verifier"];

                    if (string.IsNullOrEmpty(tokenStr) || string.IsNullOrEmpty(verifierStr))
                        return;

                    opActivate = new dravivioApiOperationSocialActivation(this.User, this.socialType, tokenStr, verifierStr);
                    break;
            }

            // Phase moves to Connecting, and listeners are told, before Start. This way they see
            // Connecting before the finish handler can run and reset it.
            if (opActivate != null)
            {
                opActivate.onFinish += opActivate_onFinish;
                phase = dravivioUserSocialConnectionPhase.Connecting;
                CallEvent(_SocialConnectionPhaseChanged, this);
                opActivate.Start();
            }
        }

        /// <summary>
        /// zrusi pokus o pripojeni se k socialni siti
        /// akorat u twitteru nemuze byt zruseno na urovni operaci, ale na urovni aplikace a musi se pockat na verifier.
        /// </summary>
        public void CancelSocialSiteConnection()
        {
            // Nothing happens when idle. Otherwise each pending operation is unhooked and its
            // field cleared, so a later completion no longer reaches this manager; nothing else is
            // called on the operations.
            if (phase == dravivioUserSocialConnectionPhase.None)
                return;

            if (opActivate != null)
            {
                opActivate.onFinish -= opActivate_onFinish;
                opActivate = null;
            }
            if (opMailConnect != null)
            {
                opMailConnect.onFinish -= opActivate_onFinish;
                opMailConnect = null;
            }
            if (opConnectViaLogin != null)
            {
                opConnectViaLogin.onFinish -= opActivate_onFinish;
                opConnectViaLogin = null;
            }
            if (opInitConnect != null)
            {
                opInitConnect.onFinish -= opInitConnect_onFinish;
                opInitConnect = null;
            }
            if (opDisconnect != null)
            {
                opDisconnect.onFinish -= opDisconnect_onFinish;
                opDisconnect = null;
            }

            // Cancelling always ends with the failed-connection event, even when the cancelled
            // flow was a disconnect.
            phase = dravivioUserSocialConnectionPhase.None;
            CallEvent(_SocialConnectionPhaseChanged, this);
            CallEvent(_SocialConnectionFailed, this);
        }

        /// <summary>
        /// Shared finish handler for the activation, e-mail and login operations. On success, the
        /// entry for the current type is marked connected (it is created if missing), and the
        /// owning user is saved without a synchronization round. Phase is set to None before the
        /// events fire, so a listener may start a new flow from inside them.
        /// </summary>
        void opActivate_onFinish(alroVel.Api.dravivioApiOperation op)
        {
            opActivate = null;
            opConnectViaLogin = null;
            if (!op.Success)
            {
                phase = dravivioUserSocialConnectionPhase.None;
                CallEvent(_SocialConnectionPhaseChanged, this);
                CallEvent(_SocialConnectionFailed, this);
                return;
            }

            phase = dravivioUserSocialConnectionPhase.None;
            socialList.GetSocialConnectyByType(this.socialType).Connected = true;
            socialList.ListOwner.SaveWithoutSynchronization();
            CallEvent(_SocialConnectionPhaseChanged, this);
            CallEvent(_SocialConnectionSucceeed, this);
        }

        /// <summary>
        /// Returns false if another flow is running. RideWithGPS and Selfloops connect this way.
        /// </summary>
        public bool BeginConnectUsingUserNameAndPassword(dravivioUserSocialConnectionType socialType, string userName, string password)
        {
            // Refused while any flow is running. The type is not checked here, so any service can
            // go through the login route; only BeginConnectUsingWeb refuses RideWithGPS and
            // Selfloops.
            if (phase != dravivioUserSocialConnectionPhase.None)
            {
                return false;
            }

            this.socialType = socialType;
            phase = dravivioUserSocialConnectionPhase.Initialization;
            opConnectViaLogin = new dravivioApiOperationSocialConnectViaLogin(socialList.ListOwner, socialType, userName, password);
            opConnectViaLogin.onFinish += opActivate_onFinish;
            CallEvent(_SocialConnectionPhaseChanged, this);

            opConnectViaLogin.Start();

            return true;
        }        

        public bool BeginConnectUsingWeb(dravivioUserSocialConnectionType socialType)
        {
            if (phase != dravivioUserSocialConnectionPhase.None)
            {
                return false;
            }

            // These two services connect only through the login route. Returning false here leaves
            // the phase at None and raises no event.
            if (socialType == dravivioUserSocialConnectionType.RideWithGPS || socialType == dravivioUserSocialConnectionType.Selfloops)
                return false;

            this.socialType = socialType;
            phase = dravivioUserSocialConnectionPhase.Initialization;
            CallEvent(_SocialConnectionPhaseChanged, this);
            
                // E-mail skips the web step. Its operation finishes in the activation handler, so
                // success marks Email connected directly from Initialization.
                if(socialType == dravivioUserSocialConnectionType.Email)
            {
                opMailConnect = new dravivioApiOperationSocialConnectEmail(this.User);
                opMailConnect.onFinish += opActivate_onFinish;
                opMailConnect.Start();
            }
            else
            {
                opInitConnect = new dravivioApiOperationSocialConnect(this.User, socialType);
                opInitConnect.onFinish += opInitConnect_onFinish;
                opInitConnect.Start();
            }            

            return true;
        }

        public bool BeginDisconnect(dravivioUserSocialConnectionType socialType)
        {
            if (phase != dravivioUserSocialConnectionPhase.None)
            {
                return false;
            }

            // The type is stored before the operation starts because the finish handler reads it
            // to choose which entry to mark disconnected.
            phase = dravivioUserSocialConnectionPhase.DisConnecting;
            this.socialType = socialType;
            CallEvent(_SocialConnectionPhaseChanged, this);

            opDisconnect = new dravivioApiOperationSocialDisconnect(this.User, socialType);
            opDisconnect.onFinish += opDisconnect_onFinish;
            opDisconnect.Start();

            return true;
        }

        /// <summary>
        /// On success the entry is marked disconnected, and the list itself is saved without
        /// synchronization. In both outcomes the phase returns to None before the events fire.
        /// </summary>
        void opDisconnect_onFinish(alroVel.Api.dravivioApiOperation op)
        {
            if (!op.Success)
            {
                opDisconnect = null;
                phase = dravivioUserSocialConnectionPhase.None;
                CallEvent(_SocialConnectionPhaseChanged, this);
                CallEvent(_SocialDisconnectionFailed, this);
                return;
            }

            opDisconnect = null;
            phase = dravivioUserSocialConnectionPhase.None;
            socialList.GetSocialConnectyByType(this.socialType).Connected = false;
            socialList.SaveWithoutSynchronization();
            CallEvent(_SocialConnectionPhaseChanged, this);
            CallEvent(_SocialDisconnectionSucceeed, this);
        }

        /// <summary>
        /// Success stores the returned address and enters WebPhase. From then on, the flow moves
        /// forward only when a navigation is passed to SocialWebBrowserUrlChanged.
        /// </summary>
        void opInitConnect_onFinish(alroVel.Api.dravivioApiOperation op)
        {
            if (!op.Success)
            {
                opInitConnect = null;
                phase = dravivioUserSocialConnectionPhase.None;
                CallEvent(_SocialConnectionPhaseChanged, this);
                CallEvent(_SocialConnectionFailed, this);
                return;
            }

            socialURL = opInitConnect.Result;
            phase = dravivioUserSocialConnectionPhase.WebPhase;
            opInitConnect = null;
            CallEvent(_SocialConnectionPhaseChanged, this);
        }

        /// <summary>
        /// Vlastnik
        /// </summary>
        public dravivioUser User => socialList.ListOwner;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public dravivioUserSocialConnectionManager (dravivioUserSocialConnectionList list)
        {
            socialList = list;
        }

        /// <summary>
        /// Current step of the single running flow; every Begin method checks that it is None.
        /// </summary>
        dravivioUserSocialConnectionPhase phase;
        /// <summary>
        /// Service of the running or most recent flow. The finish handlers read it to choose which
        /// entry to update.
        /// </summary>
        dravivioUserSocialConnectionType socialType;
        /// <summary>
        /// Each field holds the pending operation of its kind while that operation is hooked to
        /// this manager. CancelSocialSiteConnection unhooks and clears all of them.
        /// </summary>
        dravivioApiOperationSocialConnect opInitConnect;
        dravivioApiOperationSocialConnectEmail opMailConnect;
        dravivioApiOperationSocialConnectViaLogin opConnectViaLogin;
        dravivioApiOperationSocialActivation opActivate;
        dravivioApiOperationSocialDisconnect opDisconnect;
        string socialURL;
    }
}

/*
 * Keeps the list of known users, tracks which one is logged in, and runs three asynchronous flows
 * that bring a user into that list: password login, account sign-up, and social login. A subclass
 * picks the storage in SetupContainer, and the constructor then loads the saved users from it.
 * Every flow ends the same way. The returned user is merged into the list or added to it, it is
 * force-synchronised, and usrExist_SynchronizationFinished raises the success or failure event.
 * That handler picks the flow from socialStatus first, then signupActive. Social login moves
 * socialStatus through Initialization, WebAuthentication and Authentication, plus SignUpUpdate and
 * SignUpActivation for new accounts, and returns to None. Each callback ignores results that
 * arrive in the wrong status.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.ComponentModel;
using alroVel.Synchronization;
using System.Net.Json;
using alroVel.User.Subscription;
using System.Collections.Specialized;
using System.Web;
using alroVel.Device;
using alroVel.JsonStatus;
using alroVel.Api;
using alroVel.User.Login;
using alroVel.User.Social;

namespace alroVel.User
{
    /// <summary>
    /// Users are held in a notifying collection and looked up by id; the logged-in user is stored
    /// only as an id, so it must be present in that collection to be visible through LoggedUser.
    /// </summary>
    public abstract class dravivioUsersManager: dravivioSynchronizationContainer
    {
        #region Private members

        protected dravivioStorageManager<dravivioUser> storage;
        private dravivioCollectionNotificator<dravivioUser> users = new dravivioCollectionNotificator<dravivioUser>();
        /// <summary>
        /// int.MinValue is the "nobody logged in" marker; GetUserById finds no user for it as long
        /// as no user carries that id.
        /// </summary>
        private int loggedUserId = int.MinValue;
        private dravivioUserSocialConnectionManager socialManager = null;

        private dravivioWeakEvent<GenericValueChangedAction<dravivioUser>> _LoggedUserChanged;
        private dravivioWeakEvent<EventHandler> _UserAuthenticationFailed;
        private dravivioWeakEvent<dravivioUser.dravivioUserAction> _UserAuthenticationSuccess;
        private dravivioWeakEvent<EventHandler> _UserSignUpFailed;
        private dravivioWeakEvent<dravivioUser.dravivioUserAction> _UserSignUpSuccess;
        private dravivioWeakEvent<EventHandler> _UserSocialAuthenticationStatusChanged;
        private dravivioWeakEvent<dravivioUser.dravivioUserAction> _UserSocialAuthenticationSuccess;
        private dravivioWeakEvent<EventHandler> _UserSocialAuthenticationFailed;

        #endregion

        #region Public methods

        /// <summary>
        /// SetupContainer must assign storage: the base version does nothing, and a null storage
        /// makes the LoadPersistantStorage call throw NullReferenceException.
        /// </summary>
        public dravivioUsersManager()
        {
            SetupContainer();
            this.storage.LoadPersistantStorage(users);
        }

        #endregion

        #region Public properties

        public dravivioUser LoggedUser
        {
            get
            {
                return this.GetUserById(this.loggedUserId);
            }
            // The logged user is replaced in a fixed order. The id changes first, the old user's
            // device manager is disabled, and the new user is looked up again by id. Only then are
            // its zones checked, a social manager is created for it and its device manager is
            // enabled. A value that is not in Users resolves to null here, so the change event
            // then reports null.
            set
            {
                dravivioUser lastusr = this.LoggedUser;

                if (lastusr == value)
                    return;

                if (value != null)
                    this.loggedUserId = value.Id;
                else
                    this.loggedUserId = int.MinValue;

                if (lastusr != null)
                    lastusr.SetDeviceManagerEnable(false);

                dravivioUser newUsr = this.LoggedUser;

                if(newUsr != null)
                {
                    newUsr.CheckZonesSettings();

                    // Setting LoggedUser to null does not reach this line, so
                    // LoggedUserSocialManager keeps the instance made for the previous user.
                    this.socialManager = new dravivioUserSocialConnectionManager(newUsr.SocialConnections);

                    newUsr.SetDeviceManagerEnable(true);
                }

                this.CallEvent(this._LoggedUserChanged, lastusr, newUsr);
            }
        }

        /// <summary>
        /// Returns a snapshot array, so callers can iterate it while the collection is changed by
        /// login or KeepUsers.
        /// </summary>
        public dravivioUser[] Users
        {
            get
            {
                return this.users.ToArray();
            }
        }

        public dravivioUserSocialConnectionManager LoggedUserSocialManager
        {
            get
            {
                return this.socialManager;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns null when no user has the id and also when more than one does; the query runs
        /// twice, once to count and once to take the match.
        /// </summary>
        public dravivioUser GetUserById(int id)
        {
            if ((from user in this.users where user.Id == id select user).Count() != 1)
                return null;
            else
                return (from user in this.users where user.Id == id select user).First();
        }

        #endregion

        #region Authentication methods

        #region Properties

        public SocialAuthenticationStatusType SocialAuthenticationStatus
        {
            get
            {
                return this.socialStatus;
            }
        }

        public string SocialAuthenticationWebURL
        {
            get
            {
                return this.socialWebURl;
            }
        }

        /// <summary>
        /// socialTempUser is set only when the social login needs a sign-up, in opFinish_onFinish,
        /// so reading this or SocialSignUpEmail earlier throws NullReferenceException.
        /// </summary>
        public string SocialSignUpUserName
        {
            get
            {
                return this.socialTempUser.UserName;
            }
        }

        public string SocialSignUpEmail
        {
            get
            {
                return this.socialTempUser.Email;
            }
        }

        #endregion

        #region Public events
        
        public event GenericValueChangedAction<dravivioUser> LoggedUserChanged
        {
            add { this._LoggedUserChanged += value; }
            remove { this._LoggedUserChanged -= value; }
        }
        
        public event EventHandler UserAuthenticationFailed
        {
            add { this._UserAuthenticationFailed += value; }
            remove { this._UserAuthenticationFailed -= value; }
        }
        public event dravivioUser.dravivioUserAction UserAuthenticationSuccess
        {
            add { this._UserAuthenticationSuccess += value; }
            remove { this._UserAuthenticationSuccess -= value; }
        }
        
        public event EventHandler UserSignUpFailed
        {
            add { this._UserSignUpFailed += value; }
            remove { this._UserSignUpFailed -= value; }
        }
        public event dravivioUser.dravivioUserAction UserSignUpSuccess
        {
            add { this._UserSignUpSuccess += value; }
            remove { this._UserSignUpSuccess -= value; }
        }
        
        public event EventHandler UserSocialAuthenticationStatusChanged
        {
            add { this._UserSocialAuthenticationStatusChanged += value; }
            remove { this._UserSocialAuthenticationStatusChanged -= value; }
        }
        public event dravivioUser.dravivioUserAction UserSocialAuthenticationSuccess
        {
            add { this._UserSocialAuthenticationSuccess += value; }
            remove { this._UserSocialAuthenticationSuccess -= value; }
        }
        public event EventHandler UserSocialAuthenticationFailed
        {
            add { this._UserSocialAuthenticationFailed += value; }
            remove { this._UserSocialAuthenticationFailed -= value; }
        }
        
        #endregion

        #region Public methods

        /// <summary>
        /// Sends the credentials with the hardware fingerprint and machine name; the outcome
        /// arrives in opLogin_onFinish, and this method does not check or change any status.
        /// </summary>
        public void BeginUserAuthentication(string userName, string password)
        {
            dravivioApiOperationLogin opLogin = new dravivioApiOperationLogin(userName, password, dravivioHwFingerPrint.FingerPrint(), dravivioHwFingerPrint.MachineName());
            opLogin.onFinish += new dravivioApiOperation.OAuthOperationAction(this.opLogin_onFinish);
            opLogin.Start();
        }

        public void BeginCreateAccount(string userName, string password, string email)
        {
            dravivioApiOperationSignUp opSignUp = new dravivioApiOperationSignUp(userName, password, email);
            opSignUp.onFinish += new dravivioApiOperation.OAuthOperationAction(this.opSignUp_onFinish);

            // The flag is set before Start so it is already true whenever the operation finishes,
            // and the sign-up events, not the login events, are raised.
            this.signupActive = true;

            opSignUp.Start();
        }

        /// <summary>
        /// Only one social flow can run: a call while socialStatus is anything but None is ignored.
        /// The status moves to Initialization before Start so that opInit_onFinish accepts the
        /// result.
        /// </summary>
        public void BeginSocialAuthentication(dravivioApiLoginSocialType socialType)
        {
            if (this.socialStatus != SocialAuthenticationStatusType.None)
                return;

            this.socialStatus = SocialAuthenticationStatusType.Initialization;

            dravivioApiOperationInitLogin opInit = new dravivioApiOperationInitLogin();
            this.socialType = socialType;
            opInit.OpSocialType = socialType;
            opInit.onFinish += new dravivioApiOperation.OAuthOperationAction(this.opInit_onFinish);
            CallEvent(this._UserSocialAuthenticationStatusChanged, this, null);
            opInit.Start();
        }

        /// <summary>
        /// Meant to be called for each address the login browser visits; only an address whose host
        /// contains "evrinia" (any case) while in WebAuthentication is examined. A query missing
        /// the needed parameters is ignored, so a later address can still complete the login.
        /// </summary>
        public void SocialWebBrowserUrlChanged(Uri url)
        {
            if (this.socialStatus != SocialAuthenticationStatusType.WebAuthentication)
                return;

            if (url == null || !url.Host.ToLower().Contains("evrinia"))
                return;

            // Example: a query "?code=abc" gives val["code"] == "abc", which becomes the token for
            // Facebook or MapMyRide.
            NameValueCollection val = HttpUtility.ParseQueryString(url.Query);

            dravivioApiOperationFinishLogin opFinish = null;

            switch (socialType)
            {
                case dravivioApiLoginSocialType.Facebook:
                case dravivioApiLoginSocialType.MapMyRide:
                    string token = val["code"];
                    if (token == null)
                        return;
                    opFinish = new dravivioApiOperationFinishLogin(this.socialType, token);
                    break;

                case dravivioApiLoginSocialType.Twitter:
                    string mytoken = val["oauth_token"];
                    string verifier = val["oauth_verifier"];
                    if (mytoken == null || verifier == null)
                        return;
                    opFinish = new dravivioApiOperationFinishLogin(this.socialType, mytoken, verifier);
                    break;

                // Social types other than the three handled here throw
                // InvalidEnumArgumentException instead of being ignored.
                default:
                    throw new InvalidEnumArgumentException("socialType");
            }

            if (opFinish == null)
                return;

            opFinish.onFinish += new dravivioApiOperation.OAuthOperationAction(this.opFinish_onFinish);
            // The status becomes Authentication before Start so that opFinish_onFinish accepts the
            // result.
            this.socialStatus = SocialAuthenticationStatusType.Authentication;
            this.CallEvent(this._UserSocialAuthenticationStatusChanged, this, null);
            opFinish.Start();
        }

        /// <summary>
        /// Valid only after opFinish_onFinish has asked for sign-up details (SignUpUpdate). The
        /// chosen name and email overwrite those on the pending user, and the update is sent. The
        /// status becomes SignUpActivation before Start, which opUpdate_onFinish and
        /// opActivate_onFinish both require.
        /// </summary>
        public void SocialSignUpConfirmation(string username, string email)
        {
            if (this.socialStatus != SocialAuthenticationStatusType.SignUpUpdate)
                return;

            this.socialTempUser.UserName = username;
            this.socialTempUser.Email = email;

            dravivioApiOperationUpdateUser opUpdate = new dravivioApiOperationUpdateUser(this.socialTempUser, dravivioHwFingerPrint.FingerPrint(), dravivioHwFingerPrint.MachineName());
            opUpdate.onFinish += new dravivioApiOperation.OAuthOperationAction(this.opUpdate_onFinish);
            this.socialStatus = SocialAuthenticationStatusType.SignUpActivation;
            this.CallEvent(this._UserSocialAuthenticationStatusChanged, this, null);
            opUpdate.Start();
        }

        /// <summary>
        /// Resetting to None makes every pending social callback see a status mismatch and drop its
        /// result, which is how a running operation is abandoned.
        /// </summary>
        public void CancelSocialAuthentication()
        {
            if (this.socialStatus == SocialAuthenticationStatusType.None)
                return;

            this.socialStatus = SocialAuthenticationStatusType.None;
            this.CallEvent(this._UserSocialAuthenticationStatusChanged, this, null);
        }

        #endregion

        #region Private members

        /// <summary>
        /// The handler unsubscribes itself first so later synchronisations of the same user raise
        /// no further login events. The branches decide which flow finished, checked in order. A
        /// social status of SignUpActivation or Authentication means social login. Otherwise
        /// signupActive means account creation, and anything else means password login.
        /// </summary>
        private void usrExist_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            ((dravivioUser)syncObject).SynchronizationFinished -= new dravivioSynchronizableFinishAction(this.usrExist_SynchronizationFinished);

            if (this.socialStatus == SocialAuthenticationStatusType.SignUpActivation || this.socialStatus == SocialAuthenticationStatusType.Authentication)
            {
                // The status returns to None before the events fire, so a handler can start a new
                // social login at once.
                this.socialStatus = SocialAuthenticationStatusType.None;
                this.CallEvent(this._UserSocialAuthenticationStatusChanged, this, null);
                if (success)
                    this.CallEvent(this._UserSocialAuthenticationSuccess, (dravivioUser)syncObject);
                else
                    this.CallEvent(this._UserSocialAuthenticationFailed, this, null);
                return;
            }
            else if(this.signupActive)
            {
                this.signupActive = false;
                if (success)
                    this.CallEvent(this._UserSignUpSuccess, (dravivioUser)syncObject);
                else
                    this.CallEvent(this._UserSignUpFailed, this, null);
                return;
            }
            else
            {
                if (success)
                    this.CallEvent(this._UserAuthenticationSuccess, (dravivioUser)syncObject);
                else
                    this.CallEvent(this._UserAuthenticationFailed, this, null);
            }
        }

        /// <summary>
        /// On failure the error details go out with the failure event and nothing is added. On
        /// success, a user already known by id is updated in place, with the tokens copied
        /// separately, so existing references such as LoggedUser stay valid. A new user is added to
        /// the list.
        /// </summary>
        private void opLogin_onFinish(dravivioApiOperation op)
        {
            dravivioApiOperationLogin opLogin = (dravivioApiOperationLogin)op;

            if (!opLogin.Success || opLogin.Result == null)
            {
                this.CallEvent(this._UserAuthenticationFailed, this, op.GetErrorEventArgs());
                return;
            }

            dravivioUser usrExist = this.GetUserById(opLogin.Result.Id);

            if(usrExist != null)
            {
                usrExist.UpdateFromObject(opLogin.Result);
                usrExist.OAuthTokenKey = opLogin.Result.OAuthTokenKey;
                usrExist.OAuthTokenSecret = opLogin.Result.OAuthTokenSecret;
            }
            else
            {
                usrExist = opLogin.Result;
                this.users.Add(usrExist);
            }

            // Only the password login path sets the timestamp to Int64.MinValue before the forced
            // synchronisation; the sign-up and social paths keep the timestamp they already have.
            usrExist.UpdateTimestamp = Int64.MinValue;

            usrExist.SynchronizationFinished += new dravivioSynchronizableFinishAction(this.usrExist_SynchronizationFinished);
            usrExist.ForceSynchronize();
        }

        /// <summary>
        /// On failure signupActive is cleared here; on success it stays true until
        /// usrExist_SynchronizationFinished raises the sign-up event and clears it.
        /// </summary>
        private void opSignUp_onFinish(dravivioApiOperation op)
        {
            dravivioApiOperationSignUp opSignUp = (dravivioApiOperationSignUp)op;

            if(!opSignUp.Success || opSignUp.Result == null)
            {
                this.signupActive = false;
                this.CallEvent(this._UserSignUpFailed, this, op.GetErrorEventArgs());
                return ;
            }

            dravivioUser usrExist = this.GetUserById(opSignUp.Result.Id);

            if (usrExist != null)
            {
                usrExist.UpdateFromObject(opSignUp.Result);
                usrExist.OAuthTokenKey = opSignUp.Result.OAuthTokenKey;
                usrExist.OAuthTokenSecret = opSignUp.Result.OAuthTokenSecret;
            }
            else
            {
                usrExist = opSignUp.Result;
                this.users.Add(usrExist);
            }

            usrExist.SynchronizationFinished += new dravivioSynchronizableFinishAction(this.usrExist_SynchronizationFinished);
            usrExist.ForceSynchronize();
        }

        //For social

        private SocialAuthenticationStatusType socialStatus = SocialAuthenticationStatusType.None;
        private dravivioApiLoginSocialType socialType;
        private String socialWebURl = null;
        dravivioUser socialTempUser = null;

        /// <summary>
        /// Runs after SocialSignUpConfirmation; the update result is a timestamp stored on the
        /// pending user, and activation is started only after the update has succeeded.
        /// </summary>
        private void opUpdate_onFinish(dravivioApiOperation op)
        {
            if (this.socialStatus != SocialAuthenticationStatusType.SignUpActivation)
                return;
            if (!op.Success)
            {
                UserSocialAuthenticationFail(op.GetErrorEventArgs());
                return;
            }

            this.socialTempUser.UpdateTimestamp = ((dravivioApiOperationUpdateUser)op).Result;

            dravivioApiOperationActivateAccount opAct = new dravivioApiOperationActivateAccount(this.socialTempUser);
            opAct.onFinish += new dravivioApiOperation.OAuthOperationAction(this.opActivate_onFinish);

            opAct.Start();
        }

        /// <summary>
        /// After activation the pending user is merged into the list like a login result and
        /// synchronised; the status stays SignUpActivation until synchronisation ends, which is how
        /// usrExist_SynchronizationFinished recognises this flow.
        /// </summary>
        private void opActivate_onFinish(dravivioApiOperation op)
        {
            if (this.socialStatus != SocialAuthenticationStatusType.SignUpActivation)
                return;

            if (!op.Success)
            {
                UserSocialAuthenticationFail(op.GetErrorEventArgs());
                return;
            }

            dravivioUser usrExist = GetUserById(this.socialTempUser.Id);

            if (usrExist != null)
            {
                usrExist.UpdateFromObject(this.socialTempUser);
                usrExist.OAuthTokenKey = this.socialTempUser.OAuthTokenKey;
                usrExist.OAuthTokenSecret = this.socialTempUser.OAuthTokenSecret;
            }
            else
            {
                usrExist = this.socialTempUser;
                this.users.Add(usrExist);
            }

            usrExist.SynchronizationFinished += new dravivioSynchronizableFinishAction(this.usrExist_SynchronizationFinished);
            usrExist.ForceSynchronize();
        }

        private void opFinish_onFinish(dravivioApiOperation op)
        {
            if (this.socialStatus != SocialAuthenticationStatusType.Authentication)
                return;
            if(!op.Success)
            {
                UserSocialAuthenticationFail(op.GetErrorEventArgs());
                return;
            }

            dravivioApiOperationFinishLogin opFinish = (dravivioApiOperationFinishLogin)op;

            dravivioUser newOrUpdatedUsr = opFinish.Result.Item1 as dravivioUser;

            // Item2 true means the social account still needs a sign-up: the user is held in
            // socialTempUser and the flow waits in SignUpUpdate for SocialSignUpConfirmation.
            // False means the account exists and is merged and synchronised at once.
            if (!opFinish.Result.Item2)
            {
                dravivioUser usrExist = GetUserById(newOrUpdatedUsr.Id);

                // As on the other paths, the tokens are copied onto an existing user here.
                if (usrExist != null)
                {
                    usrExist.UpdateFromObject(newOrUpdatedUsr);
                    usrExist.OAuthTokenKey = newOrUpdatedUsr.OAuthTokenKey;
                    usrExist.OAuthTokenSecret = newOrUpdatedUsr.OAuthTokenSecret;
                }
                else
                {
                    usrExist = newOrUpdatedUsr;
                    this.users.Add(usrExist);
                }

                usrExist.SynchronizationFinished += new dravivioSynchronizableFinishAction(this.usrExist_SynchronizationFinished);
                usrExist.ForceSynchronize();
            }
            else
            {
                this.socialTempUser = newOrUpdatedUsr;
                this.socialStatus = SocialAuthenticationStatusType.SignUpUpdate;
                this.CallEvent(this._UserSocialAuthenticationStatusChanged, this, null);
            }
        }

        /// <summary>
        /// On success the address returned by the server is exposed through
        /// SocialAuthenticationWebURL, and the flow waits in WebAuthentication for
        /// SocialWebBrowserUrlChanged.
        /// </summary>
        private void opInit_onFinish(dravivioApiOperation op)
        {
            if (this.socialStatus != SocialAuthenticationStatusType.Initialization)
                return;

            if (!op.Success)
            {
                UserSocialAuthenticationFail(op.GetErrorEventArgs());
                return;
            }

            this.socialWebURl = ((dravivioApiOperationInitLogin)op).Result;
            this.socialStatus = SocialAuthenticationStatusType.WebAuthentication;
            CallEvent(this._UserSocialAuthenticationStatusChanged, this, null);
        }

        /// <summary>
        /// The status is reset before the events are raised, so handlers see None and may call
        /// BeginSocialAuthentication again; the error details go only with the failure event.
        /// </summary>
        private void UserSocialAuthenticationFail(dravivioErrorEventArgs errorArgs)
        {
            this.socialStatus = SocialAuthenticationStatusType.None;
            CallEvent(this._UserSocialAuthenticationStatusChanged, this, null);
            CallEvent(this._UserSocialAuthenticationFailed, this, errorArgs);
        }

        private bool signupActive = false;

        #endregion

        #endregion

        #region dravivioAPP extended methods

        /// <summary>
        /// The base version does nothing; subclasses override it to assign storage, since the
        /// constructor calls it before loading users.
        /// </summary>
        protected virtual void SetupContainer()
        {
        }

        #endregion

        #region Saving users

        /// <summary>
        /// Only the logged-in user is saved, and without synchronisation, before the base save
        /// runs; other users are not saved here.
        /// </summary>
        public override void Save()
        {
            if (this.LoggedUser != null)
                this.LoggedUser.SaveWithoutSynchronization();

            base.Save();
        }

        /// <summary>
        /// Removes every user whose id is not in ids: with users 1, 2 and 3 and ids {2}, only user
        /// 2 remains. The logged-in id is left unchanged, so LoggedUser becomes null if that user
        /// is removed.
        /// </summary>
        public void KeepUsers(IEnumerable<int> ids)
        {
            this.users.RemoveAll((u) =>
                {
                    return !ids.Contains(u.Id);
                }
            );
        }

        #endregion

        #region Synchronization

        /// <summary>
        /// The array always has exactly one element, which is null when nobody is logged in.
        /// </summary>
        public override dravivioISynchronizable[] SubSyncObjects
        {
            get
            {
                return new dravivioISynchronizable[]{this.LoggedUser};
            }
        }

        #endregion
    }
}

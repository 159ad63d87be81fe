using System;
using alroVel;
using alroVel.User;
using alroVel.User.Login;
using Caliburn.Micro;
using EvriNia.Controls;
using EvriNia.Main;
using EvriNia.Main.BackendErrors;

namespace EvriNia.Login
{
    /// <summary>
    /// Sign-in form: name and password checked by the server, a user saved on this machine, or an
    /// outside service whose page shows in the browser window. The signed-in user goes to
    /// LoginAction, which by default makes it the logged user.
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        private readonly dravivioUsersManager _usersManager;
        private string _userName;
        private string _password;
        private bool _rememberMe = true;
        private bool _useRememberMe = true;
        private WebControl _web;

        public LoginViewModel(dravivioUsersManager usersManager)
        {
            _usersManager = usersManager;
            LoginAction = user => _usersManager.LoggedUser = user;
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                NotifyOfPropertyChange(() => UserName);
                NotifyOfPropertyChange(() => CanbtnLogin);
            }
        }

        /// <summary>Set by the view from its password box.</summary>
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                NotifyOfPropertyChange(() => CanbtnLogin);
            }
        }

        public bool RememberMe
        {
            get { return _rememberMe; }
            set
            {
                _rememberMe = value;
                NotifyOfPropertyChange(() => RememberMe);
            }
        }

        /// <summary>
        /// False when signing in someone else (a partner): the remember-me choice is hidden and
        /// the user's stored choice is left as it is.
        /// </summary>
        public bool UseRememberMe
        {
            get { return _useRememberMe; }
            set
            {
                _useRememberMe = value;
                NotifyOfPropertyChange(() => UseRememberMe);
            }
        }

        public bool CanbtnLogin
        {
            get { return !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrEmpty(Password); }
        }

        /// <summary>When set, progress shows in this window instead of the main window.</summary>
        public IInfoWindow InfoWindow { get; set; }

        public Action<dravivioUser> LoginAction { get; set; }

        /// <summary>Called when a social sign-in needs the sign-up form.</summary>
        public System.Action SocialSignUpAction { get; set; }

        public void btnLogin()
        {
            log.Info("btnLogin");
            NotificationHide();
            ShowProgress(true);
            _usersManager.BeginUserAuthentication(UserName.Trim(), Password);
        }

        public void btnFacebook()
        {
            SocialLogin(dravivioApiLoginSocialType.Facebook);
        }

        public void btnTwitter()
        {
            SocialLogin(dravivioApiLoginSocialType.Twitter);
        }

        public void btnMapMyRide()
        {
            SocialLogin(dravivioApiLoginSocialType.MapMyRide);
        }

        /// <summary>A flow left unfinished (such as a sign-up form not sent) is dropped first.</summary>
        private void SocialLogin(dravivioApiLoginSocialType socialType)
        {
            log.Info("SocialLogin " + socialType);
            NotificationHide();
            _usersManager.CancelSocialAuthentication();
            _usersManager.BeginSocialAuthentication(socialType);
        }

        /// <summary>Signs in a user saved on this machine, with its stored tokens.</summary>
        public void AutoLogin(dravivioUser user)
        {
            log.Info("AutoLogin " + user.Id);
            LoginAction(user);
        }

        protected override void DoLoad()
        {
            _usersManager.UserAuthenticationSuccess += Users_UserAuthenticationSuccess;
            _usersManager.UserAuthenticationFailed += Users_UserAuthenticationFailed;
            _usersManager.UserSocialAuthenticationStatusChanged += Users_UserSocialAuthenticationStatusChanged;
            _usersManager.UserSocialAuthenticationSuccess += Users_UserAuthenticationSuccess;
            _usersManager.UserSocialAuthenticationFailed += Users_UserAuthenticationFailed;
        }

        protected override void DoUnload()
        {
            _usersManager.UserAuthenticationSuccess -= Users_UserAuthenticationSuccess;
            _usersManager.UserAuthenticationFailed -= Users_UserAuthenticationFailed;
            _usersManager.UserSocialAuthenticationStatusChanged -= Users_UserSocialAuthenticationStatusChanged;
            _usersManager.UserSocialAuthenticationSuccess -= Users_UserAuthenticationSuccess;
            _usersManager.UserSocialAuthenticationFailed -= Users_UserAuthenticationFailed;
        }

        private void ShowProgress(bool visible)
        {
            if (InfoWindow != null)
                Execute.OnUIThread(() => InfoWindow.ProgressVisible = visible);
            else
                _messenger.PublishOnUIThread(visible ? MainProgressMessage.Show : MainProgressMessage.Hide);
        }

        /// <summary>
        /// The backend reports on its own threads; the user is handed over on the UI thread,
        /// where the screens change.
        /// </summary>
        private void Users_UserAuthenticationSuccess(dravivioUser user)
        {
            log.Info("UserAuthenticationSuccess " + user.Id);
            ShowProgress(false);
            if (UseRememberMe)
                user.RememberMe = RememberMe;
            Execute.OnUIThread(() => LoginAction(user));
        }

        private void Users_UserAuthenticationFailed(object sender, EventArgs e)
        {
            log.Info("UserAuthenticationFailed " + e);
            ShowProgress(false);
            NotificationError(BackendErrors.Translate(e, EvriNia.Resources.errLogin));
        }

        /// <summary>
        /// The service's page is open only while the user signs in on it; each address the browser
        /// goes to is handed to the users manager, which waits for the redirect back.
        /// </summary>
        private void Users_UserSocialAuthenticationStatusChanged(object sender, EventArgs e)
        {
            Execute.OnUIThread(() =>
            {
                var status = _usersManager.SocialAuthenticationStatus;
                if (_web != null && status != SocialAuthenticationStatusType.WebAuthentication)
                {
                    _web.CloseDialog();
                    _web = null;
                }
                ShowProgress(status == SocialAuthenticationStatusType.Initialization || status == SocialAuthenticationStatusType.Authentication);

                if (status == SocialAuthenticationStatusType.WebAuthentication)
                {
                    _web = new WebControl(false);
                    _web.Navigating += (s, a) => { if (a.IsMainFrame) _usersManager.SocialWebBrowserUrlChanged(new Uri(a.Url)); };
                    // closed by the user: the sign-in is given up
                    _web.OnDialogClosed += () => { _web = null; _usersManager.CancelSocialAuthentication(); };
                    _web.ShowDialog(new Uri(_usersManager.SocialAuthenticationWebURL));
                }
                else if (status == SocialAuthenticationStatusType.SignUpUpdate && SocialSignUpAction != null)
                    SocialSignUpAction();
            });
        }
    }
}

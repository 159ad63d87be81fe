/*
 * Swaps the hosted UserControl between a login view and a sign-up view, and raises change
 * notifications so that anything bound to the two activation flags follows the switch. Each view
 * is created on first use and reused after that, so whatever a view holds survives switching back
 * and forth. On load the login view is shown, and its view model gets a callback that opens
 * sign-up in social mode. AutoLogin and SwitchToSignUpSocial drive the same switch from outside,
 * and SetSignUpMode pushes the chosen mode into the sign-up view's bound model.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.User;
using System.Linq.Expressions;
using System.Windows;

namespace EvriNia.Login
{
    public class LoginScreenViewModel : ViewModelBase
    {
        /// <summary>
        /// Cached view instances, created by the child properties below.
        /// </summary>
        LoginView _loginView;
        SignUpView _signUpView;
        /// <summary>
        /// The control currently shown; it is null until DoLoad or a button assigns it.
        /// </summary>
        System.Windows.Controls.UserControl _control;

        #region Events

        public void btnSignUp()
        {
            ContentControl = SignUpViewChild;
            // Normal mode makes CanPassword true again after a social sign-up, but the name and
            // email filled in by a social sign-up are not cleared, because SetByMode only acts in
            // Social mode.
            SetSignUpMode (SignUpViewModel.Mode.Normal);
        }

        public void btnLogin()
        {
            ContentControl = LoginViewChild;
        }

      

        public void btnResetPassword()
        {
            Helper.OpenUriHelper.OpenVTMyWeb("login/reset");
        }

        #endregion

        #region Properties

        public bool SignUpActivated
        {
            // Type tests on the current control, so both flags are false while nothing has been
            // shown yet.
            get { return _control is SignUpView; }
        }

        public bool LoginActivated
        {
            get { return _control is LoginView; }
        }

        public LoginView LoginViewChild
        {
            get
            {
                if (_loginView == null)
                {
                    _loginView = new LoginView();
                }
                return _loginView;
            }
        }

        public SignUpView SignUpViewChild
        {
            get
            {
                if (_signUpView == null)
                {
                    _signUpView = new SignUpView();
                }
                return _signUpView;
            }
        }

        public System.Windows.Controls.UserControl ContentControl
        {
            get
            {
                return _control;
            }
            set
            {
                _control = value;
                // The two activation flags are derived from _control, so they have to be raised
                // together with it or bindings would keep stale values.
                NotifyOfPropertyChange(() => ContentControl);
                NotifyOfPropertyChange(() => SignUpActivated);
                NotifyOfPropertyChange(() => LoginActivated);

            }
        }

        #endregion

        #region ViewModelBase implementation

        protected override void DoLoad()
        {
            dravivioLogger.GetLogger(this).Info("Loaded");

            // This relies on the login view's DataContext being a LoginViewModel, because the cast
            // result is used without a null check.
            ContentControl = LoginViewChild;
            (LoginViewChild.DataContext as LoginViewModel).SocialSignUpAction = SwitchToSignUpSocial;
        }

        protected override void DoUnload()
        {
        }

        #endregion

        #region Public Methods

        public void AutoLogin(dravivioUser user)
        {
            // The login view is shown first so that the automatic login runs in the visible view.
            btnLogin();
            (LoginViewChild.DataContext as LoginViewModel).AutoLogin(user);
        }

        public void SwitchToSignUpSocial()
        {
            ContentControl = SignUpViewChild;
            SetSignUpMode( SignUpViewModel.Mode.Social);
        }

        #endregion

        #region Private Methods

        public void SetSignUpMode(SignUpViewModel.Mode mode)
        {
            // If the bound model is missing or is not a SignUpViewModel, the mode is left
            // unchanged without any error.
            SignUpViewModel signUpViewModel = Controls.VTBind.GetBindModel(SignUpViewChild) as  SignUpViewModel;
            if (signUpViewModel !=null)
            {
                signUpViewModel.SignUpMode = mode;
            }                 
        }

        #endregion

    }

}

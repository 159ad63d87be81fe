/*
 * Validates a sign-up form through IDataErrorInfo and submits it to the users manager. In normal
 * mode it needs a name, an email, a password and a confirmation; in social mode the name and email
 * are prefilled and the password checks are dropped. Every setter raises CanbtnSignUp, and the
 * indexer, which is queried by property name when bindings validate, records one validity flag per
 * field that CanbtnSignUp combines. Submitting is asynchronous: btnSignUp shows a progress message
 * and starts the request, and the manager's success and failure events, subscribed in DoLoad and
 * removed in DoUnload, hide it and then either set the logged user or show an error.
 */
using Caliburn.Micro;
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Net.Mail;
using alroVel;
using alroVel.User;
using EvriNia.Main;
using EvriNia.Helper;
using EvriNia.Main.BackendErrors;

namespace EvriNia.Login
{
    public class SignUpViewModel : ViewModelBase, IDataErrorInfo
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        private string _userName;
        /// <summary>
        /// The validity flags are written only by the indexer and by SetByMode, and they start
        /// false, so signing up stays disabled until each required field has passed validation.
        /// </summary>
        private bool _validUserName;
        private string _email;
        private bool _validEmail;
        private string _password;
        private bool _validPassword;
        private string _passwordConfirm;
        private bool _validPasswordConfirm;
        private bool _agreeTerm;
        private Mode _mode;
        /// <summary>
        /// While this is set, the indexer marks fields invalid without returning a message, which
        /// lets SetByMode assign values and then set the flags itself.
        /// </summary>
        private bool _skipValidation;

        private readonly dravivioUsersManager _usersManager;

        public enum Mode
        {
            Normal, Social
        }

        public SignUpViewModel()
        {
            _usersManager = IoC.Get<dravivioUsersManager>();
        }

        #region Properties and Fields

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                // The name is trimmed, so "  bob " is stored as "bob" and a name of only spaces
                // becomes empty and fails validation.
                _userName = StringHelper.NullToEmpty(value).Trim();
                NotifyOfPropertyChange(() => UserName);
                NotifyOfPropertyChange(() => CanbtnSignUp);
            }
        }
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = StringHelper.NullToEmpty(value).Trim();
                NotifyOfPropertyChange(() => Email);
                NotifyOfPropertyChange(() => CanbtnSignUp);
            }
        }
     

    
        public string Password
        {
            get { return _password; }
            set
            {
                // Unlike the name and email, the password is not trimmed, so spaces count toward
                // its length and must match in the confirmation.
                _password = value;
                NotifyOfPropertyChange(() => Password);
                NotifyOfPropertyChange(() => Password);
                NotifyOfPropertyChange(() => CanbtnSignUp);
            }
        }
        public bool CanPassword
        {
            // False in Social mode, where passwords are neither checked nor sent.
            get { return _mode == Mode.Normal; }
        }
        public string PasswordConfirm
        {
            get
            {
                return _passwordConfirm;
            }
            set
            {
                _passwordConfirm = value;
                NotifyOfPropertyChange(() => PasswordConfirm);
                NotifyOfPropertyChange(() => CanbtnSignUp);
            }
        }

        public bool AgreeTerms
        {
            get
            {
                return _agreeTerm;
            }
            set
            {
                _agreeTerm = value;
                NotifyOfPropertyChange(() => AgreeTerms);
                NotifyOfPropertyChange(() => CanbtnSignUp);
            }
        }



        public bool CanbtnSignUp  //Method naming convention
        {
            get
            {
                // For example, in Social mode a valid name and email plus agreed terms give true
                // whatever the password flags hold; Normal mode also needs both password flags.
                bool result = _validUserName && _validEmail && AgreeTerms;
                if (_mode == Mode.Normal)
                    result = result && _validPassword && _validPasswordConfirm;
                return result;
            }
        }

        public Mode SignUpMode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
                // SetByMode runs before the notifications so that prefilled values are in place;
                // its UserName and Email assignments also raise CanbtnSignUp.
                SetByMode();
                NotifyOfPropertyChange(() => SignUpMode);
                NotifyOfPropertyChange(() => CanPassword);

            }
        }



        #endregion

        #region Implementation IDataErrorInfo

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "UserName":
                        // The flag is cleared first, so every early exit leaves the field invalid.
                        // A null value only occurs before the first assignment and gives no
                        // message, so an untouched field shows no error.
                        _validUserName = false;
                        if (_skipValidation) break;
                        if (UserName == null)
                            break;

                        if (UserName.Length == 0)
                        {
                            NotifyOfPropertyChange(() => CanbtnSignUp);
                            return string.Format(EvriNia.Resources.errUserName);
                        }
                        _validUserName = true;
                        break;


                    case "Email":
                        _validEmail = false;
                        if (_skipValidation) break;
                        if (Email == null)
                            break;

                        try
                        {
                            MailAddress m = new MailAddress(Email);
                            _validEmail = m.Address == Email;
                        }
                        catch { }
                        if (!_validEmail)
                        {
                            NotifyOfPropertyChange(() => CanbtnSignUp);
                            return string.Format(EvriNia.Resources.errEmailNotValid);
                        }
                        break;

                    case "Password":
                        _validPassword = false;
                        if (_skipValidation) break;
                        if (Password == null)
                            break;
                        // The minimum length is three characters: "ab" fails and "abc" passes.
                        if (Password.Length < 3)
                        {
                            NotifyOfPropertyChange(() => CanbtnSignUp);
                            return string.Format(EvriNia.Resources.errPasswordLength);
                        }
                        _validPassword = true;
                        break;
                    case "PasswordConfirm":
                        _validPasswordConfirm = false;
                        if (_skipValidation) break;
                        if (PasswordConfirm == null)
                            break;

                        // An exact, case-sensitive comparison against the current Password.
                        if (PasswordConfirm != Password)
                        {
                            NotifyOfPropertyChange(() => CanbtnSignUp);
                            return string.Format(EvriNia.Resources.errPasswordMismatch);

                        }
                        _validPasswordConfirm = true;
                        break;
                }


                // Reached for every field that passes and for any other column name, which gets no
                // error.
                NotifyOfPropertyChange(() => CanbtnSignUp);
                return null;
            }
        }

        public string Error
        {
            get { return null; }
        }

        #endregion

        #region Event Handlers



        public void linkTerm()
        {
            OpenUriHelper.OpenVTWeb("terms-of-use/");
        }

        public void btnSignUp()
        {
            log.Info("btnSignUp_Click");
            // Blocks submission when the combined flags do not allow it.
            Preconditions.CheckState(CanbtnSignUp);

            NotificationHide();
            _messenger.PublishOnUIThread(MainProgressMessage.Show);
            // Social sign-up sends only the name and email, with no password.
            if ( _mode == Mode.Normal)
                _usersManager.BeginCreateAccount(UserName, Password, Email);
            else
                _usersManager.SocialSignUpConfirmation(UserName, Email);

        }

        #endregion

        #region ViewModelBase Implementation

        protected override void DoLoad()
        {
            log.Info("Loaded");
            // The handlers stay attached only while the view is loaded and are removed in
            // DoUnload, so every subscription here needs a matching removal there.
            _usersManager.UserSignUpFailed += Users_UserSignUpFailed;
            _usersManager.UserSignUpSuccess += Users_UserSignUpSuccess;
            _usersManager.UserSocialAuthenticationSuccess += Users_UserSocialAuthenticationSuccess;
            _usersManager.UserSocialAuthenticationFailed += Users_UserSocialAuthenticationFailed;
            // Runs again on each load so that social prefill reflects the manager's current
            // values.
            SetByMode();

        }

        protected override void DoUnload()
        {
            log.Info("Unloaded");
            _usersManager.UserSignUpFailed -= Users_UserSignUpFailed;
            _usersManager.UserSignUpSuccess -= Users_UserSignUpSuccess;
            _usersManager.UserSocialAuthenticationSuccess -= Users_UserSocialAuthenticationSuccess;
            _usersManager.UserSocialAuthenticationFailed -= Users_UserSocialAuthenticationFailed;
        }

        #endregion

        #region Event Handlers

        void Users_UserSignUpSuccess(dravivioUser user)
        {
            log.Info("Users_UserSignUpSuccess" + user.Id);
            _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            // Both success paths end the same way, by hiding progress and making the new user the
            // logged user.
            _usersManager.LoggedUser = user;
        }

        void Users_UserSignUpFailed(object sender, EventArgs e)
        {
            log.Info("Users_UserSignUpFailed " + e);
            _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            // The event args and the generic sign-up message are both handed to the translation,
            // and the result is shown as the error.
            NotificationError(BackendErrors.Translate(e, EvriNia.Resources.errSignUp));
        }

        void Users_UserSocialAuthenticationSuccess(dravivioUser user)
        {
            log.Info("Users_UserSocialAuthorizationSuccess " + user.Id);
            _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            _usersManager.LoggedUser = user;
        }

        void Users_UserSocialAuthenticationFailed(object sender, EventArgs e)
        {
            log.Info("Users_UserSocialAuthorizationFailed " + e);
            _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            NotificationError(BackendErrors.Translate(e, EvriNia.Resources.errSignUp));
        }

        #endregion

        #region Privates

        private void SetByMode()
        {
            if (_mode == Mode.Social)
            {
                try
                {
                    // The finally block makes sure validation comes back on even if reading the
                    // manager's values throws. Each flag is set after its assignment, because the
                    // assignment can trigger validation, which clears the flag while skipping.
                    _skipValidation = true;
                    UserName = _usersManager.SocialSignUpUserName;
                    _validUserName = !string.IsNullOrEmpty(UserName);
                    Email = _usersManager.SocialSignUpEmail;
                    _validEmail = !string.IsNullOrEmpty(Email);

                }
                finally
                {
                    _skipValidation = false;
                }
            }
        }

        #endregion

    }
}

/*
 * Drives the dashboard top bar: the logged-in user's name and year statistics, the API connection
 * flag and whether the upgrade button shows. These properties are fed by the user manager's
 * LoggedUserChanged, the PropertyChanged events of the trial info and the current subscription,
 * and the static API connection event. The constructor replays the user and API handlers once so
 * the bar starts from the current state. RefreshShowUpgrade recomputes ShowUpgrade after each
 * user, subscription or trial change.
 */
using System;
using Caliburn.Micro;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.User;
using alroVel;
using alroVel.Api;
using alroVel.User;
using alroVel.Trial;
using alroVel.User.Subscription;


namespace EvriNia.Dashboard
{
    public class TopBarViewModel : SubscribedViewModelBase
    {
        private dravivioUser _loggedUser;
        private dravivioUserYearStats _yearStats;
        private dravivioUserSubscription _subscription;
        private readonly dravivioUsersManager _usersManager;
        private readonly dravivioTrialInfo _trialInfo;

        private bool _isApiConnected;

        /// <summary>
        /// Starts true and is overwritten by the constructor's first RefreshShowUpgrade.
        /// </summary>
        private bool _showUpgrade = true;

        public TopBarViewModel(dravivioUsersManager usersManager, dravivioTrialInfo trialInfo)
        {
            _usersManager = usersManager;
            _trialInfo = trialInfo;

            _usersManager.LoggedUserChanged += UsersManager_LoggedUserChanged;
            _trialInfo.PropertyChanged += TrialInfo_PropertyChanged;

            // Runs the handler once for the user already logged in, passed as the new user.
            UsersManager_LoggedUserChanged(null, _usersManager.LoggedUser);

            // ApiConnectedChanged is static, so this handler is attached to the operation type as
            // a whole. The direct call after it seeds IsApiConnected with the current value.
            dravivioApiOperation.ApiConnectedChanged += ApiOperation_ApiConnectedChanged;
            ApiOperation_ApiConnectedChanged(dravivioApiOperation.ApiConnected);
        }

        private void ApiOperation_ApiConnectedChanged(bool value)
        {
            IsApiConnected = value;
        }


        #region Props

        public dravivioUserYearStats YearStats
        {
            get => _yearStats;
            private set
            {
                _yearStats = value;
                NotifyOfPropertyChange(() => YearStats);
                
            }
        }

        public bool IsApiConnected
        {
            get => _isApiConnected;
            set
            {
                _isApiConnected = value;
                NotifyOfPropertyChange(() => IsApiConnected);
            }
        }

        public dravivioUser LoggedUser
        {
            get => _loggedUser;
            private set
            {
                _loggedUser = value;

                NotifyOfPropertyChange(() => LoggedUser);
                // UserName is derived from _loggedUser, so it is announced together with
                // LoggedUser.
                NotifyOfPropertyChange(() => UserName);
            }
        }

        /// <summary>
        /// Shows a placeholder text when nobody is logged in.
        /// </summary>
        public string UserName => _loggedUser != null ? _loggedUser.UserName : "(no logged user)";


        public bool ShowUpgrade
        {
            get => _showUpgrade;
            set
            {
                _showUpgrade = value;
                NotifyOfPropertyChange(() => ShowUpgrade);
            }
        }

        #endregion

        public void ProfileClick()
        {
            // Navigation goes through the messenger as a MainNavigateMessage carrying a new
            // MyCareerView.
            _messenger.PublishOnUIThread(new MainNavigateMessage(new MyCareerView()));
        }

        public void Upgrade()
        {
            // Builds the purchase or licence-extension URL from the current user name and the
            // subscription's licence number, then opens it.
            OpenUriHelper.Open(OpenUriHelper.GenerateUrlForBuyOrExtendLicence(
                LoggedUser.UserName,
                _subscription.LicenceNumber
                ));
        }


        private void UsersManager_LoggedUserChanged(dravivioUser oldUser, dravivioUser newUser)
        {
            LoggedUser = newUser;
            YearStats = newUser?.YearStats;

            // The handler moves from the old subscription to the new one, so only the current
            // user's subscription can trigger a refresh.
            if (_subscription != null)
            {
                _subscription.PropertyChanged -= Subscription_PropertyChanged;
            }
            _subscription = newUser?.Subscription;
            if (_subscription != null)
            {
                _subscription.PropertyChanged += Subscription_PropertyChanged;
            }
            RefreshShowUpgrade();
        }

        private void RefreshShowUpgrade()
        {
            // The checks run in order and the first match wins. A long trial hides the upgrade,
            // and a missing or invalid subscription shows it. Otherwise the threshold depends on
            // whether the trial is valid, and types compare by enum order. Example: a valid
            // Standard subscription with no valid trial gives Standard <= Standard, so the upgrade
            // shows; with a valid trial, the same subscription shows it only if Standard <= Trial.
            if (_trialInfo.IsLong)
            {
                ShowUpgrade = false;
            }
            else if (_subscription == null || !_subscription.IsValid)
            {
                ShowUpgrade = true;
            }
            else if (_trialInfo.IsValid)
            {
                ShowUpgrade = _subscription.Type <= dravivioUserSubscriptionType.Trial;
            }
            else
            {
                ShowUpgrade = _subscription.Type <= dravivioUserSubscriptionType.Standard;
            }
        }

        private void Subscription_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RefreshShowUpgrade();
        }
        private void TrialInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RefreshShowUpgrade();
        }
    }
}

/*
 * Drives the main window. It holds the current main content, derives the window config, right bar
 * and back action from it, and shows or hides progress indicators in response to aggregator
 * messages. On load it restores the user saved in settings, and user changes switch between the
 * login screen and the start view while persisting the remembered user id. The title and
 * subscription notifications are recomputed when the trial info or the current subscription
 * changes, and a repeated notification is suppressed.
 */
using System;
using EvriNia.Controls;
using EvriNia.Dashboard;
using EvriNia.Login;
using EvriNia.Properties;
using EvriNia.RightBar;
using EvriNia.Routes.Created;
using EvriNia.Settings;
using EvriNia.Workouts;
using alroVel;
using alroVel.Logging.GA;
using alroVel.Synchronization;
using alroVel.Trial;
using alroVel.User;
using alroVel.User.Subscription;
using Caliburn.Micro;
using log4net;
using GenericValueChangedAction = alroVel.GenericValueChangedAction<alroVel.User.dravivioUser>;

namespace EvriNia.Main
{
    public class MainWindowViewModel : ViewAware
        , IHandle<MainNavigateMessage>
        , IHandle<MainProgressMessage>
    {
        private static ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        /// <summary>
        /// Falls back to a fresh default when the content does not implement IHasMainWindowConfig
        /// or returns null, so Config is never null after a content change.
        /// </summary>
        private static MainWindowConfig GetMainContentConfig(object content)
        {
            var withConfig = content as IHasMainWindowConfig;
            return withConfig == null ? MainWindowConfig.Default : withConfig.MainWindowConfig ?? MainWindowConfig.Default;
        }

        /// <summary>
        /// The current user's subscription, the only one whose PropertyChanged is hooked; it is
        /// replaced on every user change.
        /// </summary>
        private dravivioUserSubscription _subscription;

        private string _title;
        private object _mainContent;
        private MainWindowConfig _mainWindowConfig;
        private bool _progressVisibility;
        private bool _progressFullVisibility;
        private object _rightBarContent;
        private ScrollBarConfig _rightBarConfig;

        private readonly dravivioUsersManager _usersManager;
        private readonly dravivioTrialInfo _trialInfo;
        private readonly TrackerService _trackerService;
        private readonly IEventAggregator _messenger;
        private readonly FirstLoginActionsService _firstLoginActionsService;

        /// <summary>
        /// Subscribing here means navigation and progress messages are handled from construction
        /// on, before Loaded runs.
        /// </summary>
        public MainWindowViewModel()
        {
            _mainWindowConfig = MainWindowConfig.Default;
            _rightBarConfig = ScrollBarConfig.Default;

            _usersManager = IoC.Get<dravivioUsersManager>();
            _trialInfo = IoC.Get<dravivioTrialInfo>();
            _trackerService = IoC.Get<TrackerService>();
            _messenger = IoC.Get<IEventAggregator>();
            _firstLoginActionsService = IoC.Get<FirstLoginActionsService>();

            _messenger.Subscribe(this);

            _trialInfo.PropertyChanged += TrialInfo_PropertyChanged;
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        public object MainContent
        {
            get { return _mainContent; }
            set
            {
                // Reference check: assigning the same instance again does nothing, so its back
                // action, notification hiding and tracking are not repeated.
                if (_mainContent == value)
                {
                    return;
                }

                var oldMainContent = _mainContent;

                _mainContent = value;

                log.Info("MainContent type=" + (_mainContent == null ? null : _mainContent.GetType()));

                // Config must be updated before RightBarContent is assigned below, because the
                // right bar setter reads Config.FullContent.
                Config = GetMainContentConfig(_mainContent);

                NotifyOfPropertyChange(() => MainContent);

                // Changing the content clears both progress flags, so progress for the new screen
                // has to be published after the navigation message.
                ProgressVisibility = ProgressFullVisibility = false;

                RightBarContent = (_mainContent as IHasRightBar)?.RightBar;

                // The back target is looked up on the content or, for a WPF element, on its bound
                // model, and is set only when none exists. Example: going from the dashboard to
                // settings gives the settings model a GoBackAction holding the dashboard view, and
                // GoBack assigns that same instance back to MainContent.
                var canGoBack = _mainContent as ICanGoBack;
                if (canGoBack == null && _mainContent is System.Windows.FrameworkElement)
                {
                    canGoBack = VTBind.GetBindModel((System.Windows.FrameworkElement)_mainContent) as ICanGoBack;
                }
                if (canGoBack != null && canGoBack.GoBackAction == null)
                {
                    canGoBack.GoBackAction = new GoBackAction(oldMainContent, c => MainContent = c);
                }

                // A non-permanent hide clears the previous screen's notification but leaves a
                // permanent one, since NotificationControl.Hide ignores a non-permanent hide while
                // a permanent message is shown.
                _messenger.PublishOnUIThread(NotificationMessage.Hide(this, false));

                if (_mainContent != null)
                {
                    _trackerService.TrackScreenView(_mainContent.GetType());
                }
            }
        }

        public MainWindowConfig Config
        {
            get { return _mainWindowConfig; }
            set
            {
                if (ReferenceEquals(_mainWindowConfig, value))
                {
                    return;
                }

                _mainWindowConfig = value;

                NotifyOfPropertyChange(() => Config);
            }
        }

        /// <summary>
        /// Separate flags back the normal and the full-content progress indicators;
        /// Handle(MainProgressMessage) picks one by the message's scope.
        /// </summary>
        public bool ProgressVisibility
        {
            get { return _progressVisibility; }
            set
            {
                if (_progressVisibility == value)
                {
                    return;
                }

                _progressVisibility = value;

                NotifyOfPropertyChange(() => ProgressVisibility);
            }
        }
        public bool ProgressFullVisibility
        {
            get { return _progressFullVisibility; }
            set
            {
                if (_progressFullVisibility == value)
                {
                    return;
                }

                _progressFullVisibility = value;

                NotifyOfPropertyChange(() => ProgressFullVisibility);
            }
        }

        public object RightBarContent
        {
            get { return _rightBarContent; }
            set
            {
                // A null right bar becomes the standard right bar view unless the content is in
                // full content mode or nobody is logged in, so the login screen gets no right bar.
                if (value == null && !Config.FullContent && _usersManager.LoggedUser != null)
                {
                    value = new RightBar.RightBarView();
                }

                // This setter has no equality check: it always stores, notifies and derives the
                // scroll bar config from the new right bar content.
                _rightBarContent = value;
                RightBarConfig = ScrollBarConfig.GetScrollBarConfig(_rightBarContent);

                NotifyOfPropertyChange(() => RightBarContent);
            }
        }

        public ScrollBarConfig RightBarConfig
        {
            get { return _rightBarConfig; }
            set
            {
                if (ReferenceEquals(_rightBarConfig, value))
                {
                    return;
                }

                _rightBarConfig = value;

                NotifyOfPropertyChange(() => RightBarConfig);
            }
        }

        /// <summary>
        /// The handler is attached before restoring the saved user, so CheckLoggedUser triggers the
        /// normal after-login flow. When no saved user is restored, the login screen is shown
        /// directly. A change of user reaches the handler on the UI thread, since sign-up, social
        /// sign-in and a refused token change it on the thread that ends the API call.
        /// </summary>
        public void Loaded()
        {
            _usersManager.LoggedUserChanged += (oldUser, newUser) => Execute.OnUIThread(() => UserManaged_LoggedUserChanged(oldUser, newUser));

            CheckLoggedUser();
            if (_usersManager.LoggedUser == null)
            {
                ShowLoginControl();
            }
        }

        /// <summary>
        /// Drops already handled by an inner element are skipped; only the first dropped file is
        /// considered, and the event is marked handled only when it is a workout import file.
        /// </summary>
        public void Drop(System.Windows.DragEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
                var file = files[0];

                e.Handled = FileDrop(file);
            }
        }

        private void UserManaged_LoggedUserChanged(dravivioUser oldUser, dravivioUser newUser)
        {
            log.Info("UserManaged_LoggedUserChanged oldId=" + dravivioSynchronizationIdObject.GetIdOrNull(oldUser) + " newId= " + dravivioSynchronizationIdObject.GetIdOrNull(newUser));

            if (newUser == null)
            {
                // Clearing the stored id means the next start restores nobody.
                SaveLoggedUserId(null);
                ShowLoginControl();
            }
            else
            {
                // The id is persisted only for RememberMe users; otherwise null is saved, so the
                // next start shows the login screen.
                SaveLoggedUserId(newUser.RememberMe ? newUser.Id : (int?)null);
                ShowAfterLogin();
            }

            // The handler moves from the old subscription to the new one, so a former user's
            // subscription no longer affects the title.
            if (_subscription != null)
            {
                _subscription.PropertyChanged -= Subscription_PropertyChanged;
            }

            _subscription = newUser == null ? null : newUser.Subscription;

            if (_subscription != null)
            {
                _subscription.PropertyChanged += Subscription_PropertyChanged;
            }

            CreateTitle();
            // Resetting the last message lets the new user see a notification whose text equals
            // the previous user's.
            lastNotifySubscriptionMessage = null;
            NotifySubscription();
        }

        /// <summary>
        /// Only Type and IsValid affect the title and the notification.
        /// </summary>
        private void Subscription_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Type" || e.PropertyName == "IsValid")
            {
                CreateTitle();
                NotifySubscription();
            }
        }

        private void TrialInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RemainingDays")
            {
                CreateTitle();
                NotifySubscription();
            }
        }

        private void ShowLoginControl()
        {
            MainContent = new LoginScreenView();
        }

        private void ShowAfterLogin()
        {
            // Content from the first-login service takes precedence; when it is null, the
            // dashboard is shown.
            object startingContent = _firstLoginActionsService.GetAndResetMainContent() ?? new DashboardView();
            MainContent = startingContent;
        }

        private void CheckLoggedUser()
        {
            // An id that has no local user is only logged and leaves nobody logged in.
            int? loggedUserId = Properties.Settings.Default.LoggedUserId;
            if (loggedUserId == null)
            {
                return;
            }

            dravivioUser loggedUser = _usersManager.GetUserById(loggedUserId.Value);
            if (loggedUser == null)
            {
                log.Warn(string.Format("LoggedUserId {0} has not been found among users on local machine.", loggedUserId));
                return;
            }

            _usersManager.LoggedUser = loggedUser;
        }

        private void SaveLoggedUserId(int? id)
        {
            Properties.Settings.Default.LoggedUserId = id;
            Properties.Settings.Default.Save();
        }

        private void CreateTitle()
        {
            string title = Properties.Resources.txtWindowTitle;
            string sub = null;
            // Shows the trial text while the trial is valid and the subscription is missing,
            // invalid or of a type no higher than Trial; otherwise the status text is used. A null
            // status leaves the plain title, else a title T with status S becomes "T (S)".
            if (_trialInfo.IsValid && (_subscription == null || !_subscription.IsValid || _subscription.Type <= dravivioUserSubscriptionType.Trial))
            {
                sub = "Trial period";
            }
            else
            {
                sub = SubscriptionViewModel.CreateSubscriptionStatus(_subscription);
            }

            if(sub != null)
                title = title + " (" + sub + ")";

            Title = title;
        }

        private string lastNotifySubscriptionMessage;

        private void NotifySubscription()
        {
            string message = CreateNotifySubscriptionMessage();
            // Publishes only when the text changes, but stores null too. Example: offline
            // publishes the offline text, a second offline change publishes nothing, becoming
            // valid stores null, and going offline again publishes once more, as a permanent
            // notification that screen changes do not hide.
            if (message != null && message != lastNotifySubscriptionMessage)
            {
                _messenger.PublishOnUIThread(NotificationMessage.Info(message, this, true));
            }
            lastNotifySubscriptionMessage = message;
        }

        private string CreateNotifySubscriptionMessage()
        {
            // Checks in order: no subscription or a long trial gives no message. For types Trial
            // and above, a valid subscription gives none, then offline, then the device limit is
            // reported. Any other case, including types below Trial, reports the trial expiring
            // soon while the trial is valid.
            if (_subscription == null || _trialInfo.IsLong)
            {
                return null;
            }

            if (_subscription.Type >= dravivioUserSubscriptionType.Trial)
            {
                if (_subscription.IsValid)
                {
                    return null;
                }

                if (_subscription.IsOffline)
                {
                    return Settings.Resources.txtSubscriptionOffline;
                }

                if (!_subscription.DeviceAllowed)
                {
                    return Settings.Resources.txtSubscriptionDeviceLimit;
                }
            }

            if (_trialInfo.IsValid)
            {
                return Resources.txtTrialExpireSoon;
            }

            return null;
        }



        private bool FileDrop(string file)
        {
            if (CommandLineParser.IsWorkoutImportFile(file))
            {
                IoC.Get<WorkoutImportStarter>().ShowWorkoutImport(file);
                return true;
            }
            return false;
        }

        public void Handle(MainNavigateMessage message)
        {
            MainContent = message.Content;
        }

        public void Handle(MainProgressMessage message)
        {
            if (message.FullContent)
            {
                ProgressFullVisibility = message.IsVisible;
            }
            else
            {
                ProgressVisibility = message.IsVisible;
            }
        }
    }
}

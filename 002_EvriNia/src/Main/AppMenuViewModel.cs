/*
 * Backs the application menu: each navigation command builds a fresh view and hands it to
 * MainNavigate, which publishes a MainNavigateMessage on the UI thread through the event
 * aggregator, so whichever subscriber handles that message replaces the main content. The
 * remaining commands act directly: backend synchronisation, logout, shutdown, opening help,
 * launching a remote support tool, checking for updates and showing info dialogs or windows.
 * IsLogged is driven only by the users manager's LoggedUserChanged event, hooked in the
 * constructor.
 */
using alroVel;
using alroVel.User;
using System.Windows;
using System.Windows.Threading;
using EvriNia.Controls;
using EvriNia.Dashboard;
using EvriNia.Helper;
using EvriNia.OnlineRaces;
using EvriNia.OtherRides;
using EvriNia.Routes;
using EvriNia.Settings;
using EvriNia.Updater;
using EvriNia.User;
using EvriNia.Workouts;
using Caliburn.Micro;
using EvriNia.Activities;
using EvriNia.Challenges;

namespace EvriNia.Main {
    public class AppMenuViewModel : ViewAware
    {
        private const string HELP_URI = "https://support.vendor.example";
        private readonly dravivioApplicationBackend _appBackend;
        private readonly dravivioUsersManager _usersManager;
        private readonly DialogService _dialogService;
        /// <summary>
        /// Starts false and is not read from the users manager at construction, so it reflects the
        /// login state only once LoggedUserChanged has fired.
        /// </summary>
        private bool _isLogged;
        private readonly IEventAggregator _messenger;

        public AppMenuViewModel(
            dravivioApplicationBackend appBackend, 
            dravivioUsersManager usersManager, 
            DialogService dialogService,
            IEventAggregator messenger)
        {
            _appBackend = appBackend;
            _usersManager = usersManager;
            _dialogService = dialogService;
            _messenger = messenger;

            usersManager.LoggedUserChanged += UsersManager_LoggedUserChanged;
        }

        public bool IsLogged
        {
            get { return _isLogged; }
            set
            {
                _isLogged = value;
                // The change notification is raised on every set, even when the value is the same.
                NotifyOfPropertyChange(nameof(IsLogged));
            }
        }

        public void ImportWorkout()
        {
            MainNavigate(new WorkoutImportView());
        }

        public void Synchronize()
        {
            _appBackend.ForceSynchronizeAll();
        }

        public void Logout()
        {
            // Only clears the manager's user; IsLogged changes afterwards through the
            // LoggedUserChanged handler, not here.
            _usersManager.LoggedUser = null;
        }

        public void Exit()
        {
            Application.Current.Shutdown();
        }

        public void Dashboard()
        {
            MainNavigate(new DashboardView());
        }

        public void Career()
        {
            MainNavigate(new MyCareerView());
        }

        public void AllRoutes()
        {
            // Qualified because both the Routes and Workouts namespaces are imported and each has
            // a CategoriesView.
            MainNavigate(new Routes.CategoriesView());
        }

        public void AllWorkouts()
        {
            MainNavigate(new Workouts.CategoriesView());
        }

        public void FreeRide()
        {
            MainNavigate(new FreeRideView());
        }

        public void FtpTest()
        {
            MainNavigate(new FtpTestView());
        }

        public void Challenges()
        {
            MainNavigate(new ChallengesView());
        }

        public void OnlineRaces()
        {
            MainNavigate(new OnlineRacesView());
        }

        public void Activities()
        {
            MainNavigate(new ActivitiesView());
        }

        public void Settings()
        {
            MainNavigate(new SettingsView());
        }

        public void Help()
        {
            OpenUriHelper.Open(HELP_URI);
        }

        public void HelpRemote()
        {
            string quickSupportFile = @"Support\QuickSupport\TeamViewerQS_en.exe";
            // Any shown notification is hidden before the support tool is launched.
            _messenger.PublishOnUIThread(NotificationMessage.Hide(this, true));
            try
            {
                StartProcessHelper.StartRelative(quickSupportFile);
            }
            catch (VTException tvex)
            {
                dravivioLogger.GetLogger(this).Error(tvex.Message, tvex);
                _messenger.PublishOnUIThread(NotificationMessage.Error(tvex.Message, this, false));
            }
        }

        public void Subscription()
        {
            const string ACTION_ID = "tabSubscription";
            // Opens the same settings view as Settings(), but passes this id to it.
            MainNavigate(new SettingsView(ACTION_ID));
        }

        public void Updates()
        {
            // A new updater is built on every call, in explicit-check mode.
            var updater = new Updater.Updater(UpdateMode.ExplicitCheck);
            updater.CheckForUpdate();
        }

        public void SystemInfo()
        {
            var view = new SystemInfoView();
            _dialogService.ShowOkDialog(view, Resources.menuSystemInfo);
        }

        public void About()
        {
            var view = new AboutView();

            var wnd = new InfoWindow();
            wnd.Title = EvriNia.Settings.Resources.tabAbout;
            wnd.MainContent = view;
            // Shown through its own window with Show rather than through the dialog service that
            // SystemInfo uses.
            wnd.Show();
        }

        void UsersManager_LoggedUserChanged(dravivioUser oldValue, dravivioUser newValue)
        {
            // For example, a null newValue after Logout sets IsLogged to false, and any non-null
            // user sets it to true.
            IsLogged = newValue != null;
        }

        private void MainNavigate(FrameworkElement content)
        {
            // Every navigation command goes through this single publish.
            _messenger.PublishOnUIThread(new MainNavigateMessage(content));
        }
    }
}

/*
 * Menu commands that each build a new instance of the target view and publish it in a
 * MainNavigateMessage, which MainWindowViewModel handles by making it the main content. Because a
 * new view is built on every call, choosing the same entry twice still counts as navigation and
 * gives the new view a back action to the previous screen. Logout instead clears the logged user
 * on the application backend.
 */
using Caliburn.Micro;
using EvriNia.OtherRides;
using EvriNia.Routes;
using EvriNia.Settings;
using EvriNia.Workouts;
using EvriNia.Workouts.Tp;
using alroVel;

namespace EvriNia.Main
{
    public class MenuViewModel
    {
        private readonly IEventAggregator _messenger;
        private readonly dravivioApplicationBackend _appBackend;

        public MenuViewModel(
            dravivioApplicationBackend appBackend,
            IEventAggregator messenger
            )
        {
            _messenger = messenger
                ;
            _appBackend = appBackend
                ;
        }

        public void Dashboard()
        {
            MainNavigate(new EvriNia.Dashboard.DashboardView());
        }

        public void Career()
        {
            MainNavigate(new User.MyCareerView());
        }

        public void RoutesDownloaded()
        {
            MainNavigate(new DownloadedRoutesView());
        }

        public void AllRoutes()
        {
            MainNavigate(new Routes.CategoriesView());
        }

        public void RoutesSearch()
        {
            // Progress is published after the navigation message because a main content change
            // resets the progress flags; the search view starts with a name-sorted default find
            // request.
            MainNavigate(new BrowseRoutesView(new SearchRoutesMessage(Routes.SortedBy.Name, new alroVel.Route.dravivioRouteFindRequest(), false, true), null));
            _messenger.PublishOnUIThread(MainProgressMessage.Show);
        }

        public void RoutesCreated()
        {
            MainNavigate(new Routes.Created.CreatedRoutesView());
        }

        public void AllWorkouts()
        {
            MainNavigate(new Workouts.CategoriesView());
        }

        public void ImportWorkout()
        {
            MainNavigate(new WorkoutImportView());
        }

        public void TrainingPeaksWOD()
        {
            MainNavigate(new TpWodListView());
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
            MainNavigate(new EvriNia.Challenges.ChallengesView());
        }

        public void OnlineRaces()
        {
            MainNavigate(new EvriNia.OnlineRaces.OnlineRacesView());
        }

        public void Activities()
        {
            MainNavigate(new EvriNia.Activities.ActivitiesView());
        }

        public void Settings()
        {
            MainNavigate(new SettingsView());
        }

        public void Logout()
        {
            _appBackend.LoggedUser = null;
        }

        /// <summary>
        /// Every command goes through here, so the content change is published on the UI thread
        /// whichever thread the command runs on.
        /// </summary>
        private void MainNavigate(System.Windows.FrameworkElement content)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(content));
        }
    }
}

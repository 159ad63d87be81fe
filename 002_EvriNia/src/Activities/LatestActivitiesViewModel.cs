/*
 * Lists the 20 most recent activities by start time and lets the user start a new session like one
 * of them. DoLoad subscribes to the activity manager's added and removed events and loads the
 * list, so it refreshes itself; DoUnload removes the same handlers. Start first gets the full
 * activity, then picks route pretraining, free ride navigation or workout pretraining by its
 * training type.
 */
using System;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using alroVel.Activity;
using EvriNia.Main;
using EvriNia.OtherRides;
using EvriNia.Routes.PreTraining;
using EvriNia.Workouts;

namespace EvriNia.Activities
{
    public class LatestActivitiesViewModel : ViewModelBase
    {
        private readonly dravivioActivityManager _activityManager;
        /// <summary>
        /// Starts as an empty array so the view has a list to bind before DoLoad runs.
        /// </summary>
        private dravivioActivityInfo[] _activities = new dravivioActivityInfo[] { };

        /// <summary>
        /// Each starter is kept in a field, so it stays referenced after its Start call returns; a
        /// new start replaces the previous one.
        /// </summary>
        private PretrainingRouteStarter _routeStarter;
        private PretrainingWorkoutStarter _workoutStarter;

        public LatestActivitiesViewModel()
        {
            _activityManager = IoC.Get<dravivioActivityManager>();
        }

        public dravivioActivityInfo[] Activities
        {
            get => _activities;
            // Raising the change notice here lets the view rebind each time LoadActivities swaps
            // in a new array.
            private set
            {
                _activities = value; 
                NotifyOfPropertyChange(nameof(Activities));
            }
        }

        protected override void DoLoad()
        {
            _activityManager.ActivityAdded += activityManager_ActivityAddedOrRemoved;
            _activityManager.ActivityRemoved += activityManager_ActivityAddedOrRemoved;
            LoadActivities();
        }

        /// <summary>
        /// Must undo exactly the subscriptions made in DoLoad, or the manager's events keep this
        /// view model referenced and reloading.
        /// </summary>
        protected override void DoUnload()
        {
            _activityManager.ActivityAdded -= activityManager_ActivityAddedOrRemoved;
            _activityManager.ActivityRemoved -= activityManager_ActivityAddedOrRemoved;
        }

        private void LoadActivities()
        {
            // With 25 infos this keeps the newest 20, newest first; with fewer than 20 it keeps
            // all of them.
            Activities = _activityManager.ActivityInfos.OrderByDescending(a=> a.StartTime).Take(20).ToArray();
        }

        private void activityManager_ActivityAddedOrRemoved(object sender, EventArgs rec)
        {
            LoadActivities();
        }

        public async void Start(dravivioActivityInfo info)
        {
            var activity = await _activityManager.GetOrLoadActivity(info);
            // If nothing can be loaded, an error names the activity and nothing is started.
            if (activity == null)
            {
                NotificationError(string.Format(Resources.txtActivityDownloadError, info.ActivityName));
                return;
            }

            switch (activity.TrainingType)
            {
                case alroVel.Training.dravivioTrainingType.Route:
                    // A route activity with no positive route id starts nothing; types not listed
                    // here also start nothing.
                    if (activity.VirtualRouteId > 0)
                    {
                        StartRoutePretraining(activity.VirtualRouteId);
                    }
                    break;
                case alroVel.Training.dravivioTrainingType.FreeRide:
                    StartFreeRide();
                    break;
                case alroVel.Training.dravivioTrainingType.Workout:
                    StartWorkoutPretraining(activity.IntervalId);
                    break;
            }
        }

        private void StartRoutePretraining(int id)
        {
            _routeStarter = new PretrainingRouteStarter();
            _routeStarter.Start(id);
        }

        private void StartFreeRide()
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new FreeRideView()));
        }

        private void StartWorkoutPretraining(int id)
        {
            _workoutStarter = new PretrainingWorkoutStarter();
            _workoutStarter.Start(id);
        }
    }
}

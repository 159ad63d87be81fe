using alroVel.Activity;
using Caliburn.Micro;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Activities
{
    /// <summary>
    /// Right bar of the activity detail: the activity's key values and its deletion, after which
    /// the activities list is shown.
    /// </summary>
    public class ActivityRightBarViewModel : ViewModelBase
    {
        private readonly dravivioActivity _activity;

        public ActivityRightBarViewModel(dravivioActivity activity)
        {
            _activity = activity;
        }

        public dravivioActivity Activity
        {
            get { return _activity; }
        }

        /// <summary>
        /// The activity keeps its distance in metres.
        /// </summary>
        public float DistanceKm => _activity.Distance / 1000;

        public async void Delete()
        {
            if (!IoC.Get<DialogService>().ShowYesNoDialog(_activity.ActivityName, "Delete activity"))
                return;
            ProgressVisible(true);
            try
            {
                await IoC.Get<dravivioActivityManager>().DeleteActivity(_activity);
            }
            finally
            {
                ProgressVisible(false);
            }
            _messenger.PublishOnUIThread(new MainNavigateMessage(new ActivitiesView()));
        }
    }
}

/*
 * Opens a workout's pre-training screen by id. The string overload checks the id. The number
 * overload looks the workout up locally and downloads it only when it is missing. It then
 * publishes a navigation message, or an error notification when no workout is found.
 */
using alroVel;
using alroVel.Workout;
using Caliburn.Micro;
using EvriNia.Main;

namespace EvriNia.Workouts
{
    /// <summary>
    /// Opens the pre-training screen of a workout given by id, downloading the workout when it
    /// is not on this machine.
    /// </summary>
    public class PretrainingWorkoutStarter
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        private readonly IEventAggregator _messenger;

        public PretrainingWorkoutStarter()
        {
            _messenger = IoC.Get<IEventAggregator>();
        }

        public void Start(string strId)
        {
            int id;
            // Text that is not a whole number, such as "12a", is logged and reported, and nothing
            // is opened.
            if (!int.TryParse(strId, out id))
            {
                log.Error("Wrong workout id=" + strId);
                _messenger.PublishOnUIThread(NotificationMessage.Error("Wrong workout id=" + strId));
                return;
            }
            Start(id);
        }

        public async void Start(int id)
        {
            var manager = IoC.Get<dravivioWorkoutManager>();
            var workout = manager.GetWorkoutById(id);
            try
            {
                // A library download failure is logged and leaves workout null, so it ends in the
                // error notification. Other exception types are not caught here.
                workout = workout ?? await manager.DownloadWorkoutById(id);
            }
            catch (alroVelException e)
            {
                log.Error("Cannot download workout " + id, e);
            }
            if (workout == null)
            {
                _messenger.PublishOnUIThread(NotificationMessage.Error(Resources.errWorkoutDownloadFailed));
                return;
            }
            Execute.OnUIThread(() => _messenger.PublishOnUIThread(new MainNavigateMessage(new PretrainingView(workout))));
        }
    }
}

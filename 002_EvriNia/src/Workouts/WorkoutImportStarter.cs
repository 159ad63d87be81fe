using Caliburn.Micro;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Workouts
{
    /// <summary>
    /// Opens the workout import screen and imports the given file there.
    /// </summary>
    public class WorkoutImportStarter
    {
        private readonly IEventAggregator _messenger;

        public WorkoutImportStarter(IEventAggregator messenger)
        {
            _messenger = messenger;
        }

        public void ShowWorkoutImport(string file)
        {
            var view = new WorkoutImportView();
            var model = (WorkoutImportViewModel)VTBind.GetBindModel(view);
            _messenger.PublishOnUIThread(new MainNavigateMessage(view));
            model.FileName = file;
            model.ImportWorkout();
        }
    }
}

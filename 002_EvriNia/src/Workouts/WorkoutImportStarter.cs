using Caliburn.Micro;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Workouts
{
    /// <summary>
    /// Opens the workout import screen on the given file, which it imports once when it loads.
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
            model.FileName = file;
            _messenger.PublishOnUIThread(new MainNavigateMessage(view));
        }
    }
}

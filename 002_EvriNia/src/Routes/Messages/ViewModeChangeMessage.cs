/*
 * Message carrying a requested training view mode, set once by the constructor.
 */
using EvriNia.Training;

namespace EvriNia.Routes.Messages
{
    public class ViewModeChangeMessage
    {
        private TrainingViewMode _mode;

        public TrainingViewMode Mode { get { return _mode; } }

        public ViewModeChangeMessage(TrainingViewMode mode)
        {
            _mode = mode;
        }
    }
}

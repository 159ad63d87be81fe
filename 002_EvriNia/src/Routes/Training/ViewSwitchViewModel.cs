/*
 * Holds which training view, map or video, is showing and keeps it in step with the rest of the
 * app through ViewModeChangeMessage: the two Activate methods set the local flag and publish the
 * new mode, and Handle takes the mode from incoming messages.
 */
using EvriNia.Training;
using Caliburn.Micro;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes.Training
{
    public class ViewSwitchViewModel : SubscribedViewModelBase, IHandle<ViewModeChangeMessage>
    {
        private bool _mapActive;

        public bool MapActive
        {
            get { return _mapActive; }
            set
            {
                _mapActive = value;
                NotifyOfPropertyChange(() => MapActive);
                // VideoActive is computed from MapActive, so bindings to it only refresh when this
                // setter raises the change for it too.
                NotifyOfPropertyChange(() => VideoActive);
            }
        }

        public bool VideoActive
        {
            get { return !MapActive; }
        }

        public ViewSwitchViewModel()
        {
            _mapActive = true;
        }

        public void ActivateVideo()
        {
            MapActive = false;
            _messenger.PublishOnUIThread(new ViewModeChangeMessage(TrainingViewMode.Video));
        }

        public void ActivateMap()
        {
            MapActive = true;
            _messenger.PublishOnUIThread(new ViewModeChangeMessage(TrainingViewMode.Map));
        }

        public void Handle(ViewModeChangeMessage message)
        {
            MapActive = message.Mode == TrainingViewMode.Map;
        }
    }
}

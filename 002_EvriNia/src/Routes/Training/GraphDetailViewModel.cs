/*
 * Holds the visibility toggles for the power, speed, cadence and heart-rate series of a training
 * detail graph, all on by default. Each setter raises change notification only when the value
 * actually changes, so bound views don't refresh needlessly. Close publishes a close request
 * through the inherited _messenger, naming the owning training view model as sender.
 */
using Caliburn.Micro;
using alroVel.Activity;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes.Training
{
    public class GraphDetailViewModel : ProfileGraphViewModelBase
    {
        /// <summary>
        /// Passed along as the sender of the close message, so receivers can tell which training
        /// view the detail belongs to.
        /// </summary>
        private readonly ProfileTrainingViewModel owner;

        #region Properties

        private bool _showPower = true;
        public bool ShowPower
        {
            get { return _showPower; }
            set
            {
                if (_showPower != value)
                {
                    _showPower = value;
                    NotifyOfPropertyChange("ShowPower");
                }
            }
        }

        private bool _showSpeed = true;
        public bool ShowSpeed
        {
            get { return _showSpeed; }
            set
            {
                if (_showSpeed != value)
                {
                    _showSpeed = value;
                    NotifyOfPropertyChange("ShowSpeed");
                }
            }
        }

        private bool _showCadence = true;
        public bool ShowCadence
        {
            get { return _showCadence; }
            set
            {
                if (_showCadence != value)
                {
                    _showCadence = value;
                    NotifyOfPropertyChange("ShowCadence");
                }
            }
        }

        private bool _showHeart = true;
        public bool ShowHeart
        {
            get { return _showHeart; }
            set
            {
                if (_showHeart != value)
                {
                    _showHeart = value;
                    NotifyOfPropertyChange("ShowHeart");
                }
            }
        }

        #endregion

        public GraphDetailViewModel(dravivioActivity activity, ProfileTrainingViewModel owner)
            : base(activity)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The message goes out with PublishOnUIThread, so its handlers run on the UI thread no
        /// matter where Close is called from.
        /// </summary>
        public void Close()
        {
            TrainingMessage message = TrainingMessage.CloseTrainingDetail;
            message.Sender = owner;
            _messenger.PublishOnUIThread(message);
        }
    }
}

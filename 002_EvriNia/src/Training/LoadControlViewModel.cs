using EvriNia.Controls;

namespace EvriNia.Training
{
    /// <summary>
    /// The load control of a training window (target and own load, change by a step); the
    /// window shows it while IsVisible.
    /// </summary>
    public class LoadControlViewModel : LoadControlData
    {
        private bool _isVisible;

        public LoadControlViewModel(bool visible)
        {
            _isVisible = visible;
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        private bool _compact;
        private float _targetOffset;

        /// <summary>Whether the rider may shift the target by an offset (workouts).</summary>
        public bool SupportResistanceOffset { get; set; }

        /// <summary>Hides the drop-down (shared rides).</summary>
        public bool Compact
        {
            get { return _compact; }
            set { _compact = value; NotifyOfPropertyChange(() => Compact); }
        }

        public float TargetOffset
        {
            get { return _targetOffset; }
            set { _targetOffset = value; NotifyOfPropertyChange(() => TargetOffset); }
        }
    }
}

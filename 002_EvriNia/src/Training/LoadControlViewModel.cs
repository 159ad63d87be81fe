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
    }
}

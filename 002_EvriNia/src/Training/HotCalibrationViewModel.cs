/*
 * Watches the training clock to offer calibration after warm-up. The constructor subscribes to
 * training time changes. The first change with 600 seconds or more elapsed unsubscribes and sets
 * IsAfterInit on the UI thread, which notifies bindings once.
 */
using System;
using Caliburn.Micro;
using alroVel.Training;

namespace EvriNia.Training
{
    /// <summary>
    /// Calibration during a ride: offered once the trainer has warmed up (IsAfterInit, after ten
    /// minutes of riding); Calibrate starts it.
    /// </summary>
    public class HotCalibrationViewModel : PropertyChangedBase
    {
        private static readonly TimeSpan WarmUpTime = TimeSpan.FromMinutes(10);

        private readonly dravivioTraining _training;
        private readonly Action _startCalibration;
        private bool _isAfterInit;

        public HotCalibrationViewModel(dravivioTraining training, Action startCalibration)
        {
            _training = training;
            _startCalibration = startCalibration;
            _training.TrainingTimeChanged += Training_TrainingTimeChanged;
        }

        public bool IsAfterInit
        {
            get { return _isAfterInit; }
            private set
            {
                if (_isAfterInit == value)
                    return;
                _isAfterInit = value;
                NotifyOfPropertyChange(() => IsAfterInit);
            }
        }

        public void Calibrate()
        {
            // Runs the action given at construction; it does not check IsAfterInit itself.
            _startCalibration();
        }

        private void Training_TrainingTimeChanged(dravivioTraining training)
        {
            // ElapsedTime is compared with 600, the warm-up in seconds. The flag check stops any
            // further work from events that arrive after the flag is set.
            if (_isAfterInit || training.ElapsedTime < WarmUpTime.TotalSeconds)
                return;
            _training.TrainingTimeChanged -= Training_TrainingTimeChanged;
            Execute.OnUIThread(() => IsAfterInit = true);
        }
    }
}

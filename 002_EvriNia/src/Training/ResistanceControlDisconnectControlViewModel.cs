/*
 * Tracks one rider's trainer connection to drive a warning. SetMember moves the connection-status
 * subscription from the previous rider's device manager to the new one and refreshes both
 * properties. Status events refresh IsDisconnected on the UI thread.
 */
using Caliburn.Micro;
using alroVel.Device;
using alroVel.Training.Member;

namespace EvriNia.Training
{
    /// <summary>
    /// Warns while the trainer of a rider is not connected, so the resistance is not controlled.
    /// </summary>
    public class ResistanceControlDisconnectControlViewModel : PropertyChangedBase
    {
        private dravivioTrainingLocalUser _member;

        public string MemberName => _member?.MemberName;

        /// <summary>
        /// No rider, or a rider without a trainer, counts as connected, so no warning shows.
        /// </summary>
        public bool IsDisconnected => _member != null && _member.User.DeviceManager.Trainer != null
            && !_member.User.DeviceManager.Trainer.IsConnected;

        public void SetMember(dravivioTrainingLocalUser member)
        {
            if (_member != null)
                _member.User.DeviceManager.TrainerConnectionStatusChanged -= DeviceManager_TrainerConnectionStatusChanged;
            _member = member;
            if (_member != null)
                _member.User.DeviceManager.TrainerConnectionStatusChanged += DeviceManager_TrainerConnectionStatusChanged;
            // Passing null detaches the handler and clears the warning.
            NotifyOfPropertyChange(() => MemberName);
            NotifyOfPropertyChange(() => IsDisconnected);
        }

        private void DeviceManager_TrainerConnectionStatusChanged(dravivioDevice device)
        {
            Execute.OnUIThread(() => NotifyOfPropertyChange(() => IsDisconnected));
        }
    }
}

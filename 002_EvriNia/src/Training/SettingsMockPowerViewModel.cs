using Caliburn.Micro;
using alroVel.Device.Mock;
using alroVel.User;

namespace EvriNia.Training
{
    /// <summary>
    /// In the training settings, the power the Mock trainer simulates; shown only when the user's
    /// trainer is the Mock device.
    /// </summary>
    public class SettingsMockPowerViewModel : PropertyChangedBase
    {
        private readonly dravivioDeviceMockInfo _mockInfo;

        public SettingsMockPowerViewModel(dravivioUser user)
        {
            var device = user.DeviceManager.Trainer?.ResistanceContorollerDevice;
            _mockInfo = device?.DeviceInfo as dravivioDeviceMockInfo;
        }

        public bool IsVisible => _mockInfo != null;

        public int Power
        {
            get { return _mockInfo == null ? 0 : _mockInfo.Power; }
            set
            {
                if (_mockInfo == null)
                    return;
                _mockInfo.Power = value;
                NotifyOfPropertyChange(() => Power);
            }
        }
    }
}

/*
 * Gives this device a dravivioDeviceBleKickr controller, built in SetupController from this
 * device, its write, finish-command and record methods, and null last.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.BlueGiga.DeviceType
{
    /// <summary>
    /// Wahoo KICKR trainer.
    /// </summary>
    public class dravivioDeviceBlueGigaKickr : dravivioDeviceBlueGiga
    {
        public dravivioDeviceBlueGigaKickr(dravivioDeviceInfoBlueGiga info)
            : base(info)
        {
        }

        protected override void SetupController()
        {
            _controller = new dravivioDeviceBleKickr(WriteData, FinishCommandWithResult, this, RecordValue, null);
        }
    }
}

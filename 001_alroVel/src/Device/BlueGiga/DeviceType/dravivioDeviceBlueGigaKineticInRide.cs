/*
 * Gives this device a dravivioDeviceBLEKineticInRide controller, built in SetupController from
 * this device, its write, finish-command and record methods, and null last.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.BlueGiga.DeviceType
{
    /// <summary>
    /// Kinetic trainer with the inRide power sensor.
    /// </summary>
    public class dravivioDeviceBlueGigaKineticInRide : dravivioDeviceBlueGiga
    {
        public dravivioDeviceBlueGigaKineticInRide(dravivioDeviceInfoBlueGiga info)
            : base(info)
        {
        }

        protected override void SetupController()
        {
            _controller = new dravivioDeviceBLEKineticInRide(WriteData, FinishCommandWithResult, this, RecordValue, null);
        }
    }
}

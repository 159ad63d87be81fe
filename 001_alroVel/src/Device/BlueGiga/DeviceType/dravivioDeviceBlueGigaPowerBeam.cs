/*
 * Gives this device a dravivioDeviceBLEPowerBeam controller, built in SetupController from this
 * device, its write, finish-command and record methods, and null last.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.BlueGiga.DeviceType
{
    /// <summary>
    /// TalroDor PowerBeam, Hammer and Magnus trainers.
    /// </summary>
    public class dravivioDeviceBlueGigaPowerBeam : dravivioDeviceBlueGiga
    {
        public dravivioDeviceBlueGigaPowerBeam(dravivioDeviceInfoBlueGiga info)
            : base(info)
        {
        }

        protected override void SetupController()
        {
            _controller = new dravivioDeviceBLEPowerBeam(WriteData, FinishCommandWithResult, this, RecordValue, null);
        }
    }
}

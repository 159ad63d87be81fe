/*
 * Creates the FE-C controller with OnCommandsChange as its settings callback. When a capabilities
 * page switches slope support on or off, supportedCommands is replaced with the controller's new
 * command list.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.BlueGiga.DeviceType
{
    /// <summary>
    /// Brarelio trainer over FE-C.
    /// </summary>
    public class dravivioDeviceBrarelioFECTrainer : dravivioDeviceBlueGiga
    {
        public dravivioDeviceBrarelioFECTrainer(dravivioDeviceInfoBlueGiga info)
            : base(info)
        {
        }

        private void OnCommandsChange(dravivioDeviceCommandType[] commands)
        {
            supportedCommands = commands;
        }

        protected override void SetupController()
        {
            _controller = new dravivioDeviceBLEBrarelioFEC(WriteData, FinishCommandWithResult, this, RecordValue, OnCommandsChange);
        }
    }
}

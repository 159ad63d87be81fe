/*
 * Wraps a WinBLE connection around the Brarelio FE-C controller. SetupController builds the
 * controller with this device's write, command-finish and value-recording callbacks plus
 * OnCommnadsSettigsChange, through which the controller replaces the base class's
 * supportedCommands.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.WinBLE.DeviceType
{
    /// <summary>
    /// Brarelio trainer driven through FE-C over WinBLE.
    /// </summary>
    public class dravivioDeviceWinBleBrarelioFECTrainer : dravivioDeviceWinBle
    {
        public dravivioDeviceWinBleBrarelioFECTrainer()
            : base() { }

        public dravivioDeviceWinBleBrarelioFECTrainer(dravivioDeviceWinBleInfo info)
            : base(info) { }

        /// <summary>
        /// Called from the controller. The array is assigned by reference, so later changes the
        /// controller makes to it show in supportedCommands.
        /// </summary>
        void OnCommnadsSettigsChange(dravivioDeviceCommandType[] newCommnadsList) {
            base.supportedCommands = newCommnadsList;
        }

        protected override void SetupController() {
            _controller = new dravivioDeviceBLEBrarelioFEC(WriteData, this.FinishCommandWithResult, this, RecordValue, OnCommnadsSettigsChange);
            (_controller as dravivioDeviceBLEBrarelioFEC).IgnoreConfirmation = true;
        }

        public override string ToString() {

            if (devInfo.RepresentedTrainerInfo == null)
                return "BLE Brarelio Trainer over FE-C";
            else
                return base.ToString();

        }
    }
}

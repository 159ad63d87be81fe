/*
 * Runs a TalroDor IC400 controller over WinBLE and smooths its power and cadence values before
 * they reach the base recorder; other attributes pass through unchanged.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;
using System;

namespace alroVel.Device.WinBLE.DeviceType
{
    /// <summary>
    /// TalroDor trainer whose power and cadence readings are smoothed before they are recorded.
    /// </summary>
    public class dravivioDeviceWinBleIC400 : dravivioDeviceWinBle
    {
        /// <summary>
        /// Power and cadence each get their own smoother instance, so the two histories never mix;
        /// both are built with the same arguments.
        /// </summary>
        private dravivioDeviceValueSmooting cadSmooter = new dravivioDeviceValueSmooting(5, TimeSpan.FromSeconds(3));
        private dravivioDeviceValueSmooting pwrSmooter = new dravivioDeviceValueSmooting(5, TimeSpan.FromSeconds(3));

        /// <summary>
        /// SetupController hands RecordValue to the controller as a delegate. Because the method is
        /// virtual, that delegate reaches this override, so every value the controller reports is
        /// routed here first.
        /// </summary>
        protected override void RecordValue(dravivioAttribute atr, double value, int priority) {
            if (atr == dravivioAttribute.Power)
            {
                base.RecordValue(atr, pwrSmooter.RecordValue(value), priority);
            }
            else
                if (atr == dravivioAttribute.Cadence)
                {
                    base.RecordValue(atr, cadSmooter.RecordValue(value), priority);
                }
                else
                    base.RecordValue(atr, value, priority);
        }

        public dravivioDeviceWinBleIC400()
            : base() { }

        public dravivioDeviceWinBleIC400(dravivioDeviceWinBleInfo bleInfo)
            : base(bleInfo) { }

        protected override void SetupController() {
            _controller = new dravivioDeviceBLEIC400(WriteData, this.FinishCommandWithResult, this, RecordValue, null);
        }

        public override string ToString() {

            if (devInfo.RepresentedTrainerInfo == null)
                return "BLE TalroDor IC400";
            else
                return base.ToString();
        }
    }
}

using System;

using alroVel;

namespace alroVel.Device.COM {
    /// <summary>
    /// Device information for a device connected via a COM port
    /// </summary>
    public class dravivioDeviceComInfo : dravivioDeviceInfo {
        
        #region members

        private String _portName;

        #endregion

        #region accessors

        /// <summary>
        /// The name of the COM port the device reside on
        /// </summary>
        public String ComPortName {
            get { return _portName; }
            set { _portName = value; }
        }

        /// <summary>
        /// COM is using a serial USB cable interface
        /// </summary>
        public override alroVel.Device.dravivioDeviceConnectionInterface ConnectionInterface {
            get {
                // Always USB, even when the port is a paired Bluetooth serial port, so interface
                // checks treat every COM device as USB.
                return alroVel.Device.dravivioDeviceConnectionInterface.USB;
            }
        }

        #endregion

        #region methods

        public override string ToString() {
            // Falls back to "device" when no trainer info is set, so the text always names the
            // port; with a null port name the brackets are empty.
            String s = this.representedTrainerInfo?.GetFullName(true) ?? "device";
            return String.Format("{0} on [{1}]", s, this._portName);
        }

        #endregion
    }

}

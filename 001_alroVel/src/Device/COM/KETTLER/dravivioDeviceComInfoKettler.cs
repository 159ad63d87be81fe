/*
 * Extends COM device info with a KETTLER model type and a connection-method flag, and shows the
 * type and COM port name when rendered as text.
 */
using System;

using alroVel;

namespace alroVel.Device.COM.KETTLER {
    public class dravivioDeviceComInfoKettler : dravivioDeviceComInfo {

        private dravivioDeviceComKettlerType _type;
        private bool _connectionNew = false;
        public bool ConnectionNewMethod {
            get { return this._connectionNew; }
            set { this._connectionNew = value; }
        }

        public dravivioDeviceComKettlerType KettlerType {
            get { return this._type; }
            set { this._type = value; }
        }

        public override string ToString() {
            // Replaces the base text, so any represented trainer name is not shown.
            return String.Format("KETTLER {0} [{1}]", this._type.ToString(), this.ComPortName);
        }
    }
}

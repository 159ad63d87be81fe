using System;

namespace alroVel.Device.BLE.BrinedexUpdateFW.FWService
{
    /// <summary>
    /// App exception when handling firmware download/load
    /// </summary>
    public class FirmwareUpdateException : Exception
    {
        /// <summary>
        /// Thrown when the service answers without an error status but the payload is unusable, for
        /// example an empty key or a missing image.
        /// </summary>
        public FirmwareUpdateException() { }
        public FirmwareUpdateException(string message) : base(message) { }
    }
}

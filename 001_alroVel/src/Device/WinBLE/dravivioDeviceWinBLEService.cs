using System;

namespace alroVel.Device.WinBLE
{
    /// <summary>
    /// One GATT service of a paired device: its UUID and the Windows device path it is opened by.
    /// Two instances describing the same service are equal, so a fresh scan result matches the
    /// stored one.
    /// </summary>
    public class dravivioDeviceWinBLEService
    {
        public string ServiceGUID { get; set; }

        public string DeviceServicePath { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as dravivioDeviceWinBLEService;
            return other != null
                && string.Equals(ServiceGUID, other.ServiceGUID, StringComparison.OrdinalIgnoreCase)
                && string.Equals(DeviceServicePath, other.DeviceServicePath, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(ServiceGUID ?? "") ^ StringComparer.OrdinalIgnoreCase.GetHashCode(DeviceServicePath ?? "");
        }
    }
}

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace alroVel.Device.BlueGiga
{
    /// <summary>
    /// A Bluetooth LE device found through the BlueGiga dongle: its advertised name and services.
    /// </summary>
    public class dravivioDeviceInfoBlueGiga : dravivioDeviceInfo
    {
        public string DeviceName { get; set; }

        /// <summary>
        /// Advertised services; null until the scan has seen them.
        /// </summary>
        public List<Guid> Services { get; set; }

        [XmlIgnore]
        public override dravivioDeviceConnectionInterface ConnectionInterface => dravivioDeviceConnectionInterface.WinBLE;

        public override string ToString()
        {
            return DeviceName;
        }
    }
}

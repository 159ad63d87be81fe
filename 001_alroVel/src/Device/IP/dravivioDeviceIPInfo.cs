using System.Xml.Serialization;

namespace alroVel.Device.IP
{
    /// <summary>
    /// A device on the local network. Its address is its ID, so editing the ID moves the device.
    /// </summary>
    public class dravivioDeviceIPInfo : dravivioDeviceInfo
    {
        [XmlIgnore]
        public string IPAddress
        {
            get { return DeviceID?.IDValue; }
            set
            {
                if (DeviceID == null)
                    DeviceID = new dravivioDeviceID();
                DeviceID.IDValue = value;
            }
        }

        [XmlIgnore]
        public override dravivioDeviceConnectionInterface ConnectionInterface => dravivioDeviceConnectionInterface.IP;

        public override string ToString()
        {
            return "IP " + IPAddress;
        }
    }
}

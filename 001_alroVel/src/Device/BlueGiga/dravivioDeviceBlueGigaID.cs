using System;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Device.BlueGiga
{
    /// <summary>
    /// Bluetooth device address with its address type (public or random); the ID text is the
    /// address bytes as hex pairs joined by '-'.
    /// </summary>
    public class dravivioDeviceBlueGigaID : dravivioDeviceID
    {
        public dravivioDeviceBlueGigaID()
        {
        }

        public dravivioDeviceBlueGigaID(byte[] address, byte addressType)
        {
            Address = address;
            AddressType = addressType;
        }

        [XmlIgnore]
        public byte[] Address { get; set; }

        public byte AddressType { get; set; }

        [XmlElement]
        public override string IDValue
        {
            get { return Address == null ? null : BitConverter.ToString(Address); }
            set { Address = value?.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray(); }
        }
    }
}

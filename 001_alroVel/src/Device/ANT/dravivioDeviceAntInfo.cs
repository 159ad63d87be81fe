using System;
using System.Xml.Serialization;

namespace alroVel.Device.ANT
{
    /// <summary>
    /// Opis svih detalja i mogucnosti jednog uredjaja, svaki uredjaj koji se koristi mora imati ekvivalentan
    /// opis kako bi se pristupilo kreiranju
    /// </summary>
    public class dravivioDeviceAntInfo:dravivioDeviceInfo
    {

        /// <summary>
        /// konstruiše info bez informacija, prazan
        /// </summary>
        public dravivioDeviceAntInfo()
        {
            
        }
     
        
        

        [XmlIgnore]
        public override dravivioDeviceConnectionInterface ConnectionInterface { get { return dravivioDeviceConnectionInterface.ANT; } }

        /// <summary>
        /// ljudski ispis
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Throws if the ID is null or not an ANT ID.
            return "ID:"+(((dravivioDeviceAntID)this.id).DeviceID);
        }

        public override string GetActivityStatisticID()
        {
            var antId = (dravivioDeviceAntID)id;
            // Only the low 16 bits of the device ID are used, and type and transmission are
            // truncated to a byte each; IDs differing above those bits share a statistic ID.
            var res = new byte[]
                          {
                              //MSB of device ID
                              (byte)((antId.DeviceID & 0xFF00) >> 8),
                              //LSB of device ID
                              (byte)(antId.DeviceID & 0xFF),
                              //device type
                              (byte)antId.TypeID,
                              //transmission type
                              (byte)antId.TransmissionID
                          };
            // Example: device 1234 (0x04D2), type 17, transmission 5 gives "04-D2-11-05".
            return BitConverter.ToString(res);
        }

    }
}

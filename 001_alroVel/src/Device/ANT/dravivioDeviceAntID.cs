using System;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Device.ANT
{
    /// <summary>
    /// ANT+ identifikacija uredjaja
    /// </summary>
    public class dravivioDeviceAntID:dravivioDeviceID
    {
        /// <summary>
        /// ID - serijski broj koji dodeljuje uredjaj
        /// </summary>
        protected int devID;

        /// <summary>
        /// Tip uredjaja 
        /// </summary>
        protected int typeID;

        /// <summary>
        /// Serijski broj koji pripada odredjenom tipu uredjaja, neki uredjaji mogu da imaju iste tipove i ID prvog dela
        /// tako da je on razlog postojanja
        /// </summary>
        protected int txID;

        /// <summary>
        /// Type 16 marks the ID as a multi-remote; IDs of another class are never one.
        /// </summary>
        public static bool IsMultiRemote(dravivioDeviceID deviceId)
        {
            var r = deviceId as dravivioDeviceAntID;
            if (r == null)
                return false;
            return r.TypeID == 16;
        }
        
        /// <summary>
        /// id uredjaja
        /// </summary>
        [XmlIgnore]
        public int DeviceID
        {
            get { return devID; }
            // Each part can be set only while it is still 0, so a part assigned 0 can later be set
            // once more; every set rebuilds the ID string.
            set
            {
                if (devID != 0)
                    throw new InvalidOperationException("cannot update device ID !");
                devID = value;
                SetIDString();
            }
        }

        /// <summary>
        /// konstruiše anonimni device id
        /// </summary>
        public dravivioDeviceAntID()
        {

        }

        /// <summary>
        /// kompletan id u string obliku
        /// </summary>
        [XmlElement]
        public override string IDValue
        {
            get
            {
                return sDevID;
            }
            set
            {
                if (value == null)
                    return;
                // Malformed text is ignored and the previous ID stays; with three parts, a
                // non-numeric part makes Int32.Parse throw after sDevID is already set.
                if (!value.Contains('-'))
                    return;
                //id uredjaja je oblika Device ID - Device Type - Transmission type
                string[] parts = value.Split('-');
                if (parts.Length != 3)
                    return;

                sDevID = value;
                // Fields are written directly, skipping the write-once setters, so deserialization
                // can fill an ID at any time.
                devID = Int32.Parse(parts[0]);
                typeID = Int32.Parse(parts[1]);
                txID = Int32.Parse(parts[2]);
            }
        }

        /// <summary>
        /// upit u string
        /// </summary>
        protected virtual void SetIDString()
        {
            // Example: device 1234, type 17, transmission 5 gives "1234-17-5", the form IDValue
            // parses back.
            sDevID = string.Format("{0}-{1}-{2}", devID, typeID, txID);
        }


        /// <summary>
        /// tip uredjaja
        /// </summary>
        [XmlIgnore]
        public int TypeID
        {
            get { return typeID; }
            set
            {
                if (typeID != 0)
                    throw new InvalidOperationException("cannot update device ID !");
                typeID = value;
                SetIDString();
            }
        }

        /// <summary>
        /// tip trasmisija
        /// </summary>
        [XmlIgnore]
        public int TransmissionID
        {
            get { return txID; }
            set
            {
                if (txID != 0)
                    throw new InvalidOperationException("cannot update device ID !");
                txID = value;
                SetIDString();
            }
        }

        /// <summary>
        /// ljudski ispis id-a
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("Dev:{0} Type:{1} TX:{2}", devID, typeID, txID);
        }
    }
}

using System.Xml.Serialization;

namespace alroVel.Device.ANT
{
    /// <summary>
    /// A device that broadcasts under two ANT IDs (one per channel); it matches either of them.
    /// </summary>
    public class dravivioDeviceAntDualID : dravivioDeviceID
    {
        public dravivioDeviceAntID FirstID { get; set; }

        public dravivioDeviceAntID SecondID { get; set; }

        [XmlIgnore]
        public override string IDValue
        {
            get { return FirstID + "+" + SecondID; }
            set { }
        }

        public override bool ContainsID(dravivioDeviceID singleID)
        {
            return (FirstID != null && FirstID.ContainsID(singleID)) || (SecondID != null && SecondID.ContainsID(singleID));
        }
    }
}

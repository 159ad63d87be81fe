/*
 * Pairs a notification's Id with its TypeId; default struct equality compares both fields, so
 * equal Ids with different types differ.
 */
namespace alroVel.Notification
{
    using System.Xml.Serialization;

    public struct dravivioNotificationUniqueId
    {
        [XmlAttribute]
        public int Id;
        [XmlAttribute]
        public int TypeId;

        public dravivioNotificationUniqueId(int id, int typeId)
        {
            this.Id = id;
            this.TypeId = typeId;
        }
    }
}

/*
 * Category record whose Id and Order are XML attributes. Update copies a downloaded category's
 * values into this one through dravivioUpdateHelper.
 */
using alroVel.Synchronization;
using System.Xml.Serialization;
using alroVel.Api;

namespace alroVel.Category
{
    public class dravivioCategory
    {
        [XmlAttribute]
        [dravivioSynchronizationMark(false)]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Picture { get; set; }

        public void Update(dravivioCategory downloaded)
        {
            dravivioUpdateHelper.UpdateFromObject(this, downloaded);
        }

        [XmlAttribute]
        public int Order { get; set; } = -1;
    }
}

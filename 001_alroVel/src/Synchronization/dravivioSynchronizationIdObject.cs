/*
 * Adds a server-side id to a synchronizable object. Int32.MinValue marks an object that exists
 * only locally; such an object always reports itself due for synchronization, and its id can be
 * set once, for example when UpdateFromObject copies it from an object that already has one.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security;

namespace alroVel.Synchronization
{
    public abstract class dravivioSynchronizationIdObject : dravivioSynchronizationObject
    {
        public static int? GetIdOrNull(dravivioSynchronizationIdObject o)
        {
            return o == null ? null : (int?)o.Id;
        }

        /// <summary>
        /// Int32.MinValue means no id yet; the setter allows exactly one change away from it.
        /// </summary>
        protected int _id = Int32.MinValue;

        [dravivioSynchronizationMark(false)]
        [XmlAttribute("id")]
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                // A second assignment throws even for the same value, while assigning
                // Int32.MinValue leaves the object unassigned, so another set is still allowed.
                if (_id != Int32.MinValue)
                    throw new SecurityException("Web Id cannot be remodified. can be just one-time set");

                _id = value;
            }
        }

        [XmlIgnore]
        public bool CreatedLocaly
        {
            get
            {
                return _id == Int32.MinValue;
            }
        }

        protected override bool ShouldSynchronizeSelf()
        {
            if (CreatedLocaly)
                return true;
            else
                return base.ShouldSynchronizeSelf();
        }

        public override void UpdateFromObject(dravivioSynchronizationObject obj)
        {
            base.UpdateFromObject(obj);

            dravivioSynchronizationIdObject syncObj = obj as dravivioSynchronizationIdObject;
            // The id is copied only from a source that has one into a target that lacks one, so
            // the one-time setter cannot throw here.
            if ((syncObj != null) && (this.CreatedLocaly) && (!syncObj.CreatedLocaly))
            {
                Id = syncObj.Id;
            }
        }
    }
}

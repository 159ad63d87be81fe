/*
 * Keeps a notifying list of device attribute values. Adding a value first invalidates every stored
 * value for the same attribute and drops those whose Age exceeds DEVICE_VALUES_CACHE. Insert
 * ignores its index and appends, so the list stays in arrival order and GetLastValueForAttribute
 * returns the newest value.
 */
using alroVel;
using alroVel.Device;
using System;
using System.Linq;

namespace alroVel.Device
{
    public class dravivioDeviceValuesList : dravivioCollectionNotificator<dravivioDeviceAttributeValue>
    {
        public const double DEVICE_VALUES_CACHE = 120.0;

        public override void Add(dravivioDeviceAttributeValue item)
        {
            if (Contains(item))
                return;

            // Iterates over a snapshot made by ToArray, so Remove does not change the sequence
            // being enumerated.
            foreach (dravivioDeviceAttributeValue oAtr in (from obj in this where obj.Attribute == item.Attribute select obj).ToArray())
            {
                oAtr.Invalidate(item);

                if (oAtr.Age > DEVICE_VALUES_CACHE)
                    Remove(oAtr);
            }

            base.Add(item);
        }

        public dravivioDeviceAttributeValue GetLastValueForAttribute(dravivioAttribute atr)
        {
            return (from obj in this where obj.Attribute == atr select obj).LastOrDefault();
        }

        public override void Insert(int index, dravivioDeviceAttributeValue item)
        {
            base.Add(item);
        }
    }
}

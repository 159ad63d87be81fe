/*
 * Base for payload decoders: RecieveData returns null and environment settings are ignored unless
 * a subclass overrides them, and tmLastRecieve stays DateTime.MinValue until a subclass records a
 * receive.
 */
using System;


namespace alroVel.Device.PageReader
{
    public abstract class dravivioDevicePageReader
    {
        protected DateTime tmLastRecieve = DateTime.MinValue;
        protected dravivioDevicePageReader()
        {

        }
        public virtual dravivioAttributeValue[] RecieveData(byte[] data)
        {
            return null;
        }

        public virtual void ApplyEnnvironmentSettings(dravivioIDeviceEnvironment settings)
        {
            
        }
    }
}

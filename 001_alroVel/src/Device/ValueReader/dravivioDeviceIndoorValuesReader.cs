/*
 * Adapts the value reader for indoor riding. It caps power from the trainer's resistance
 * controller at TRAINER_POWER_PRIORITY. When a speed reading becomes current and no better power
 * source is present, it asks the trainer for the power at that speed and feeds it back as a
 * low-priority virtual power value. Higher numbers win in the base reader, so a real power source
 * above VIRTUAL_POWER_PRIORITY displaces the virtual one.
 */
using alroVel.Device.Contoller;
using alroVel.Threading;
using System;
using alroVel.Device;
using alroVel.Collections;

namespace alroVel.Device.ValueReader
{
    public class dravivioDeviceIndoorValuesReader:dravivioDeviceValuesReader
    {
        public const int VIRTUAL_POWER_PRIORITY = 50;
        public const int TRAINER_POWER_PRIORITY = 95;

        private dravivioDeviceTrainer trainer;

        protected override void dataProvider_NewValue(dravivioDeviceAttributeValue val)
        {
            // A controller reading above 95 is re-created at 95 and passed on, so the trainer
            // never outranks sources set above 95.
            if (val.Device==trainer.ResistanceContorollerDevice && val.Attribute == dravivioAttribute.Power && val.Priority > TRAINER_POWER_PRIORITY)
            {
                var deviceVal = new dravivioDeviceAttributeValue(val.Device, val.Attribute, val.Value, TRAINER_POWER_PRIORITY);
                base.dataProvider_NewValue(deviceVal);
                return;
            }
            base.dataProvider_NewValue(val);

            if (!val.IsValid || val.Attribute != dravivioAttribute.Speed)
                return;

            // The base reader may have dropped this speed on priority. Only a speed that is now
            // the stored one drives virtual power.
            if (GetCurrectValueByAttribute(dravivioAttribute.Speed) != val)
                return;

            var powerAv = GetCurrectValueByAttribute(dravivioAttribute.Power);
            // Skips when a valid power above 50 holds the slot, for example a power meter at 80. A
            // stored virtual value at exactly 50 does not block, so a new speed from the same
            // device refreshes it.
            if (powerAv != null && powerAv.IsValid && powerAv.Priority>VIRTUAL_POWER_PRIORITY)
                return;

            double v;
            // No power is produced when the trainer cannot map this speed.
            if (!trainer.GetPowerFromSpeed(val.Value,out v))
                return;
            var deviceVirtualVal = new dravivioDeviceAttributeValue(val.Device, dravivioAttribute.Power, v, VIRTUAL_POWER_PRIORITY);
            base.dataProvider_NewValue(deviceVirtualVal);
        }

        public dravivioDeviceIndoorValuesReader(dravivioIDeviceValuesProvidersContainer dataProvider, dravivioDeviceTrainer trainer)
            :base(dataProvider)
        {
            this.trainer = trainer;
        }
    }
}

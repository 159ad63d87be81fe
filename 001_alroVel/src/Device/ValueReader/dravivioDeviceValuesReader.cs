/*
 * Merges attribute values from all providers into one current value per attribute and raises
 * ValueChanged for each accepted or newly invalid value. Each incoming value is filtered first.
 * Pedal power meter readings are then combined into a single value for pedalCheck.FinalDevice,
 * with a derived power balance. Finally, the value takes its attribute slot only if it wins on
 * priority. A timer periodically reports stored values that valuesValidCheckHelper says have just
 * gone invalid, then runs the pedal check's own invalidation. curValues is the shared state, and
 * every read and write of it is guarded by a lock on itself.
 */
using alroVel.Collections;
using alroVel.Device;
using alroVel.Device.Reader;
using alroVel.Threading;
using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device.ValueReader
{
    public class dravivioDeviceValuesReader : dravivioEventRaiser, dravivioIValuesReader, IDisposable
    {
        private dravivioIDeviceValuesProvidersContainer dataProvider;

        private dravivioWeakEvent<dravivioAttributeValue.dravivioAttributeValueAction> _ValueChanged;
        public event dravivioAttributeValue.dravivioAttributeValueAction ValueChanged
        {
            add => _ValueChanged+= value;
            remove => _ValueChanged -= value;
        }

        private Dictionary<dravivioAttribute, dravivioDeviceAttributeValue> curValues = new Dictionary<dravivioAttribute, dravivioDeviceAttributeValue>();
        private dravivioValidCheckHelper<dravivioAttribute> valuesValidCheckHelper = new dravivioValidCheckHelper<dravivioAttribute>();

        private Contoller.dravivioDevicePedalCheck pedalCheck = new Contoller.dravivioDevicePedalCheck();

        private alroVel.Threading.OneTickTimer tmrInvalidator;

        public dravivioDeviceValuesReader(dravivioIDeviceValuesProvidersContainer dataProvider)
        {
            // Started immediately with InvalidationCheck as its callback, and disposed in Dispose.
            tmrInvalidator = new OneTickTimer(InvalidationCheck, 2000L);
            tmrInvalidator.Start(0L);

            this.dataProvider = dataProvider;
            dataProvider.NewValue += dataProvider_NewValue;
        }

        private void InvalidationCheck(object sender)
        {
            List<dravivioDeviceAttributeValue> invalidValues;
            lock(curValues)
            {
                // Only the list is built under the lock. The events fire after the lock is
                // released, so slow handlers do not hold up incoming values.
                invalidValues = valuesValidCheckHelper.GetNewInvalidValues(curValues.Values, v => v.Attribute).ToList();
            }
            foreach (var v in invalidValues)
            {
                CallEvent(_ValueChanged,v);
            }
            pedalCheck.InvalidationCheck();
        }

        public Contoller.dravivioDevicePedalCheck PedalController => pedalCheck;

        protected virtual void dataProvider_NewValue(dravivioDeviceAttributeValue val)
        {
            // Invalid values and values without a device are dropped before any merging. Power is
            // also dropped when pedalCheck.CheckDevice refuses the device.
            if (!val.IsValid)
                return;

            if (val.Device == null)
                return;

            if (val.Attribute == dravivioAttribute.Power && !pedalCheck.CheckDevice(val.Device))
                return;

            // Readings from the left or right pedal are rewritten to come from FinalDevice, so
            // both pedals share one attribute slot.
            if (pedalCheck.LeftPedal == val.Device || pedalCheck.RightPedal == val.Device)
            {
                if (val.Attribute == dravivioAttribute.Power)
                {
                    var oPedal = pedalCheck.LeftPedal == val.Device ? pedalCheck.RightPedal : pedalCheck.LeftPedal;
                    var powerOpponent = oPedal?.GetCurrectValueByAttribute(dravivioAttribute.Power);

                    if (powerOpponent != null && powerOpponent.IsValid)
                    {
                        double balance;
                        // Balance is the right pedal's share of total power in percent, whichever
                        // pedal sent the reading. For example, left 120 and right 80 give 80 / 200
                        // * 100 = 40.
                        if (val.Device == pedalCheck.LeftPedal)
                            balance = (powerOpponent.Value / (val.Value + powerOpponent.Value)) * 100;
                        else
                            balance = (val.Value / (val.Value + powerOpponent.Value)) * 100;

                        // When both sides read 0, the division gives NaN, which this replaces with
                        // an even 50.
                        if ((val.Value + powerOpponent.Value) == 0)
                            balance = 50.0;

                        val = new dravivioDeviceAttributeValue(pedalCheck.FinalDevice, dravivioAttribute.Power, powerOpponent.Value + val.Value, val.Priority);
                        // The balance goes through this same method before the combined power is
                        // stored, so it is arbitrated by priority like any other value.
                        dataProvider_NewValue(new dravivioDeviceAttributeValue(pedalCheck.FinalDevice, dravivioAttribute.PowerBalance, balance, dravivioDevicePriorities.GetPriorityForReader(ReaderSource.PowerMeter_Pedal, dravivioAttribute.PowerBalance)));
                    }
                    else
                    {
                        // With no valid reading from the other pedal, one side is doubled to stand
                        // in for the total, so 90 becomes 180.
                        val = new dravivioDeviceAttributeValue(pedalCheck.FinalDevice, dravivioAttribute.Power, val.Value * 2, val.Priority);
                    }
                }else if (val.Attribute == dravivioAttribute.Cadence)
                {
                    var oPedal = pedalCheck.LeftPedal == val.Device ? pedalCheck.RightPedal : pedalCheck.LeftPedal;
                    var cadOpponent = oPedal?.GetCurrectValueByAttribute(dravivioAttribute.Cadence);
                    if (cadOpponent != null && cadOpponent.IsValid)
                    {
                        // Cadence takes the higher of the two pedals rather than a sum, so 88 and
                        // 90 give 90.
                        val = new dravivioDeviceAttributeValue(pedalCheck.FinalDevice, dravivioAttribute.Cadence, Math.Max(cadOpponent.Value, val.Value), val.Priority);
                    }
                    else
                    {
                        val = new dravivioDeviceAttributeValue(pedalCheck.FinalDevice, dravivioAttribute.Cadence, val.Value, val.Priority);
                    }
                }
                else if (val.Device!=pedalCheck.FinalDevice)
                {
                    // Any other pedal attribute moves to FinalDevice with its value and priority
                    // unchanged.
                    val = new dravivioDeviceAttributeValue(pedalCheck.FinalDevice, val.Attribute, val.Value, val.Priority);
                }
            }

            lock (curValues)
            {
                // The new value replaces the stored one unless the stored value is still valid and
                // beats it on priority, or ties on priority from another device. A stored value
                // that has gone invalid is always replaced. For example, with a stored 95 from the
                // trainer, a new 50 is dropped, another 95 from the trainer replaces it, and a 100
                // from any device replaces it.
                var oldVal = curValues.GetValueOrDefault(val.Attribute);
                if(oldVal!=null && oldVal.IsValid)
                {
                    if (oldVal.Priority > val.Priority) //Má lepší prioritu než nová hodnota
                        return;
                    if (oldVal.Priority==val.Priority && oldVal.Device!=val.Device) //Má stejnou prioritu jako nová hodnota, ale nová hodnota je od jiného source
                        return;
                }
                    

                curValues[val.Attribute] = val;
            }
            // Raised outside the lock, and only for accepted values.
            CallEvent(_ValueChanged, val);
        }

        public dravivioDeviceAttributeValue[] CurrentValues
        {
            get
            {
                lock (curValues)
                    return curValues.Values.ToArray();
            }
        }

        public dravivioDeviceAttributeValue GetCurrectValueByAttribute(dravivioAttribute AttributeType)
        {
            // Searches a snapshot copy. Since curValues has one entry per attribute, at most one
            // value matches, and null is returned when the attribute has no value yet.
            return CurrentValues.FirstOrDefault(obj => obj.Attribute == AttributeType);
        }
        dravivioAttributeValue[] dravivioIValuesReader.CurrentValues => CurrentValues;
        dravivioAttributeValue dravivioIValuesReader.GetCurrectValueByAttribute(dravivioAttribute AttributeType) => GetCurrectValueByAttribute(AttributeType);

        public void Dispose()
        {
            dataProvider.NewValue -= dataProvider_NewValue;
            pedalCheck.Dispose();
            // The null check makes a repeated Dispose skip the timer.
            if (tmrInvalidator != null)
            {
                tmrInvalidator.Dispose();
                tmrInvalidator = null;
            }
        }
    }
}

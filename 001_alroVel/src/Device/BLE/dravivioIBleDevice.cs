/*
 * Defines GATT access to a Bluetooth LE device: reading and writing characteristics by GUID,
 * support checks, and an event carrying the data a characteristic delivers.
 */
using System;

namespace alroVel.Device.BLE
{
    public delegate void CharacteristicDataEvent(dravivioIBleDevice device, Guid characteristic, byte[] data);

    /// <summary>
    /// A Bluetooth LE device reached through GATT characteristics.
    /// </summary>
    public interface dravivioIBleDevice
    {
        event CharacteristicDataEvent OnBleDataRecieved;
        void ReadCharacteristicData(Guid characteristic);
        /// <summary>
        /// withResponse defaults to false and wait to true; the update controller passes true for
        /// withResponse.
        /// </summary>
        bool WriteCharacteristicData(Guid characteristic, byte[] data, bool withResponse = false, bool wait = true);
        bool SupportCharacterictic(Guid characteristic);
        bool SupportService(Guid service);
        dravivioDeviceAttributeValue GetCurrectValueByAttribute(dravivioAttribute AttributeType);
    }
}

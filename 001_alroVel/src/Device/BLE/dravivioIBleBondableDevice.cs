using System;

namespace alroVel.Device.BLE
{
    /// <summary>
    /// A Bluetooth LE device that pairs with a passkey the user types in.
    /// </summary>
    public interface dravivioIBleBondableDevice
    {
        bool IsBonded { get; }
        void EnterPairingPasskey(UInt32 passkey);
        event Action<dravivioIBleBondableDevice, bool> BondingFinished;
    }
}

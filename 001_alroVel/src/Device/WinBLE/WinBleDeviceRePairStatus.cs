/*
 * Two-valued status, Normal or Required, for a Windows BLE device.
 */
namespace alroVel.Device.WinBLE
{
    public enum WinBleDeviceRePairStatus
    {
        Normal,
        Required
    }
}

/*
 * Connection interfaces a device can use, or Unspecified.
 */
namespace alroVel.Device
{
    public enum dravivioDeviceConnectionInterface
    {
        Unspecified,
        ANT,
        WinBLE,
        USB,
        IP
    }
}

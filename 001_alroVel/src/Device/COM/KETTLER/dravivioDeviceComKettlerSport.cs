/*
 * Defines the sport kinds used with Kettler devices in the COM namespace.
 */
namespace alroVel.Device.COM.KETTLER
{
    public enum dravivioDeviceComKettlerSport
    {
        cycling,
        running,
        walking,
        rowing
    }
}

namespace alroVel.Device
{
    /// <summary>
    /// Marks a device object (a sensor, trainer or remote control).
    /// </summary>
    public interface dravivioIDevice
    {
    }
}

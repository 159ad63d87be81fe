namespace alroVel.Device.BlueGiga
{
    /// <summary>
    /// Published when a BlueGiga dongle has been found and opened.
    /// </summary>
    public class dravivioDeviceBlueGigaInsertedMessage
    {
    }
}

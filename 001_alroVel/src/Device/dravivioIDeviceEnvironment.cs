namespace alroVel.Device
{
    /// <summary>
    /// Read-only weight, circumference and gear ratio values offered to devices.
    /// </summary>
    public interface dravivioIDeviceEnvironment
    {
        double Weight { get; }
        double Circumference { get; }
        double GearRatio { get; }
    }
}

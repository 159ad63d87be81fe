namespace alroVel.Device
{
    /// <summary>
    /// Three trainer modes: Controllable, PowerToSpeed and SpeedToPower.
    /// </summary>
    public enum dravivioDeviceTrainerMode
    {
        Controllable,
        PowerToSpeed,
        SpeedToPower
    }
}

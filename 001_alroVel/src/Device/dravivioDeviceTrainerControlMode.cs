namespace alroVel.Device
{
    /// <summary>
    /// PowerControl is ERG mode: the trainer holds a target power.
    /// </summary>
    public enum dravivioDeviceTrainerControlMode
    {
        PowerControl,
        SlopeControl
    }
}

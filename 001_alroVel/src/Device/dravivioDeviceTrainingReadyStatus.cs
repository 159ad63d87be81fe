namespace alroVel.Device
{
    /// <summary>
    /// Readiness for training: OK, or which input is missing.
    /// </summary>
    public enum dravivioDeviceTrainingReadyStatus
    {
        OK,
        MissingPower,
        MissingSpeed,
        MissingSecondPedal
    }
}

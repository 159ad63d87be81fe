namespace alroVel.Device.BLE.BrinedexUpdateFW.FWService
{
    /// <summary>
    /// Image kinds the firmware service numbers in its "type" field.
    /// </summary>
    public enum FirmwareType
    {
        MCU = 0,
        MCU_BootLoader = 1,
        Radio = 2,
        Radio_BootLoader = 3,
        Radio_SoftDevice = 4
    }

    /// <summary>
    /// How important a change of the change log is ("type" of an entry).
    /// </summary>
    public enum ChangeInfoLevel
    {
        Info = 0,
        Recommended = 1,
        Critical = 2
    }

    /// <summary>
    /// Outcome of an update as reported to the firmware service.
    /// </summary>
    public enum LogUpdateStatus
    {
        Success = 0,
        Failed = 1,
        Aborted = 2
    }
}

namespace alroVel.Device
{
    /// <summary>
    /// Connection states a device passes through, including an error state.
    /// </summary>
    public enum dravivioDeviceConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected,
        ConnectionError
    }
}

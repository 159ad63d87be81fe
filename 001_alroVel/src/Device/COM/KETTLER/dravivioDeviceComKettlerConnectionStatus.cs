namespace alroVel.Device.COM.KETTLER
{
    /// <summary>
    /// Handshake steps with the console: after the port opens its type, id and model name are
    /// asked for before it counts as connected.
    /// </summary>
    public enum dravivioDeviceComKettlerConnectionStatus
    {
        Disconnected,
        Connecting,
        TypeSearching,
        IdSearching,
        TypeNameSearching,
        Connected
    }
}

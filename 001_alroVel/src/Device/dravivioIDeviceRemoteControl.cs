namespace alroVel.Device
{
    /// <summary>
    /// Exposes a single event, onRemoteControlAction, of type RemoteControlAction.
    /// </summary>
    public interface dravivioIDeviceRemoteControl
    {
        event RemoteControlAction onRemoteControlAction;
    }
}

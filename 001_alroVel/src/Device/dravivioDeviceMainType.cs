namespace alroVel.Device
{
    /// <summary>
    /// Main device kinds, from Unspecify through ANT, WinBLE and COM to Mock.
    /// </summary>
    public enum dravivioDeviceMainType
    {
        Unspecify,
        ANT,
        WinBLE,
        COM,
        BlueGiga,
        IP,
        Mock
    }
}

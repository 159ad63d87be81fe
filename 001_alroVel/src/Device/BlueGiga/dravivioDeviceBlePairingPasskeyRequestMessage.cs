namespace alroVel.Device.BlueGiga
{
    /// <summary>
    /// Published when a device asks for its pairing passkey; the client shows the passkey dialog.
    /// </summary>
    public class dravivioDeviceBlePairingPasskeyRequestMessage
    {
        public dravivioDeviceBlePairingPasskeyRequestMessage(dravivioDeviceBlueGiga device, dravivioBlueGigaManager manager)
        {
            Device = device;
            Manager = manager;
        }

        public dravivioDeviceBlueGiga Device { get; private set; }

        public dravivioBlueGigaManager Manager { get; private set; }
    }
}

using System;

namespace alroVel.Device.PedalData
{
    /// <summary>
    /// A power meter pedal that sends force vectors over the crank revolution.
    /// </summary>
    public interface dravivioIPedalDataProvider
    {
        bool SupportPedalData { get; }
        event EventHandler<dravivioPedalDataPacket> PedalDataRecieved;
    }
}

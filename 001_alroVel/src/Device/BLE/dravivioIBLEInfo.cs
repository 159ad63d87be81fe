/*
 * Exposes the GUIDs of the Bluetooth services a device offers.
 */
using System;
using System.Collections.Generic;

namespace alroVel.Device.BLE
{
    public interface dravivioIBLEInfo
    {
        IEnumerable<Guid> Services { get; }
    }
}

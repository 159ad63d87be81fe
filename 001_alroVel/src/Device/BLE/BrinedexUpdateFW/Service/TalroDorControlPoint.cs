using System.Collections.Generic;

namespace alroVel.Device.BLE.BrinedexUpdateFW.Service
{
    public enum CommandEnum : ushort
    {
        GetBDA = 0xF9
    }

    /// <summary>
    /// A request for the TalroDor control point characteristic.
    /// </summary>
    public class ControlPointMessage
    {
        public byte[] packet;
    }

    /// <summary>
    /// Control point requests: the command code (two bytes, little-endian) followed by its
    /// arguments. The device answers with a status word, the same code and the result.
    /// </summary>
    public static class TalroDorControlPoint
    {
        public static ControlPointMessage controlPointCommand(CommandEnum command, byte[] args)
        {
            var packet = new List<byte> { (byte)command, (byte)((ushort)command >> 8) };
            if (args != null)
                packet.AddRange(args);
            return new ControlPointMessage { packet = packet.ToArray() };
        }
    }
}

/*
 * Holds contiguous image bytes from a start address. Data copies them on each read, and EndAddress
 * is the first address past the last byte.
 */
using System.Collections.Generic;

namespace alroVel.Device.BLE.BrinedexUpdateFW.IntelHex
{
    /// <summary>
    /// Contiguous bytes of an image starting at Address.
    /// </summary>
    public class IntelHexBlock
    {
        private readonly List<byte> data = new List<byte>();

        public IntelHexBlock(long address)
        {
            Address = address;
        }

        public long Address { get; private set; }

        public byte[] Data => data.ToArray();

        public long EndAddress => Address + data.Count;

        public void AddData(byte[] bytes)
        {
            // A null array adds nothing.
            if (bytes != null)
                data.AddRange(bytes);
        }
    }
}

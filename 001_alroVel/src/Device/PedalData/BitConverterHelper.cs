namespace alroVel.Device.PedalData
{
    /// <summary>
    /// Little-endian field readers for the packed pedal data frames. 12-bit fields are signed.
    /// </summary>
    internal static class BitConverterHelper
    {
        public static int GetInt4High(byte value)
        {
            return value >> 4;
        }

        /// <summary>
        /// The 12 bits from data[pos] and the low nibble of data[pos + 1].
        /// </summary>
        public static int GetInt12Low(byte[] data, int pos)
        {
            return SignExtend12(data[pos] | ((data[pos + 1] & 0x0F) << 8));
        }

        /// <summary>
        /// The 12 bits from the high nibble of data[pos] and data[pos + 1].
        /// </summary>
        public static int GetInt12High(byte[] data, int pos)
        {
            return SignExtend12((data[pos] >> 4) | (data[pos + 1] << 4));
        }

        public static ushort ToUInt16(byte[] data, int pos)
        {
            return (ushort)(data[pos] | (data[pos + 1] << 8));
        }

        private static int SignExtend12(int value)
        {
            return (value & 0x800) != 0 ? value - 0x1000 : value;
        }
    }
}

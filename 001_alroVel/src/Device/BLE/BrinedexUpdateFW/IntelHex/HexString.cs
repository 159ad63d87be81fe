using System;
using System.Globalization;
using System.Linq;

namespace alroVel.Device.BLE.BrinedexUpdateFW.IntelHex
{
    public static class HexString
    {
        /// <summary>
        /// Bytes of the hex digits of a text; anything else is skipped: the ':' of an Intel HEX
        /// record, the spaces of TI text and its closing "q".
        /// </summary>
        public static byte[] decode(string hex)
        {
            hex = new string(hex.Where(Uri.IsHexDigit).ToArray());
            if (hex.Length % 2 != 0)
                throw new FormatException("odd number of hex digits");
            var result = new byte[hex.Length / 2];
            for (int i = 0; i < result.Length; i++)
                result[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return result;
        }

        public static long decodeValue(string hex)
        {
            return long.Parse(hex.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
    }
}

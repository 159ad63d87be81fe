using System;
using System.Linq;
using alroVel.Collections;

namespace alroVel.Device.BLE.BrinedexUpdateFW.Devices
{
    /// <summary>
    /// Struct for managing Brinedex BDA (6 byte number) conversion (to/from json and sendevent strings)
    /// </summary>
    public struct BrinedexBDA
    {
        /// <summary>
        /// Normally holds 6 bytes, but any length, including null, is accepted. The implicit
        /// conversions share this array and do not copy it.
        /// </summary>
        private byte[] data;

        /// <summary>
        /// Get underlying data
        /// </summary>
        public byte[] Data { get { return data; } }

        /// <summary>constructor</summary>
        public BrinedexBDA(byte[] data)
        {
            this.data = data;
        }

        /// <summary>Is this an empty/null struct?</summary>
        public bool IsEmpty
        {
            get { return data == null || data.Length == 0; }
        }

        /// <summary>is this empty/null  OR consisting of all zeros?</summary>
        public bool IsEmptyOrZero
        {
            get
            {
                return IsEmpty || data.All(b => b == 0);
            }
        }

        /// <summary>is this BDA of normal length (6 values)?</summary>
        public bool IsValidLength
        {
            get
            {
                return data != null && data.Length == 6;
            }
        }

        /// <summary>
        /// ToString implementation
        /// </summary>
        public override string ToString()
        {
            // Returns null rather than an empty string for an empty address, so a JSON field built
            // from it gets a null value.
            if (data == null || data.Length == 0)
            {
                return null;
            }

            return string.Join(":", data.Select(b => b.Hex2String()));
        }

        /// <summary>Implicit conversion from byte[] to this structure.</summary>
        public static implicit operator BrinedexBDA(byte[] data)
        {
            return new BrinedexBDA(data);
        }
        /// <summary>Implicit conversion to byte[] from this structure.</summary>
        public static implicit operator byte[](BrinedexBDA bda) { return bda.data; }

        /// <summary>Convert colon delimited HEX string into Brinedex BDA struct</summary>
        public static BrinedexBDA Parse(string strBda)
        {
            // Blank input gives the default struct, whose Data is null. Convert.ToByte throws on
            // any chunk that is not hex or is larger than 0xFF.
            if (string.IsNullOrWhiteSpace(strBda))
            {
                return default(BrinedexBDA);
            }

            String[] chuncks = strBda.Split(':');
            return new BrinedexBDA(chuncks.Select(s => Convert.ToByte(s, 16)).ToArray(chuncks.Length));
        }
    }
}

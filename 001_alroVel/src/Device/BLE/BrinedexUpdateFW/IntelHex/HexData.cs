/*
 * Parses firmware image text into records and address blocks. IntelHexRecord decodes a single
 * ":"-prefixed Intel HEX line and checks its length, record type and checksum, throwing
 * InvalidOperationException on any mismatch. TIHexData replaces its base class's initialization
 * with TI text parsing: each "@" line opens a new block at the given address, and every other
 * non-empty line appends its decoded bytes to the current block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Api;

namespace alroVel.Device.BLE.BrinedexUpdateFW.IntelHex
{
    public class IntelHexRecord
    {
        const byte MIN_RECORD_SIZE = 11;
        const int BYTE_MASK = 0xFF;
        const int SHORT_MASK = 0xFFFF;

        public int Address { get; private set; }
        public byte RecordType { get; private set; }
        public int Checksum { get; private set; }
        public byte[] Data { get; private set; }
        public string String { get; private set; }

        /// <summary>
        /// Calculates the checksum for a particular record
        /// </summary>
        /// <param name="data">The record to checksum</param>
        /// <returns>The computed checksum</returns>
        public static int computeChecksum(byte[] data)
        {
            int checksum = 0;
            int i = 0;
            while (i < data.Length)
            {
                checksum += data[i++];
            }
            // The result is the two's complement of the low byte of the sum. For example, bytes 02
            // 00 00 04 sum to 6, so the result is 256-6 = 250 (0xFA); a sum of 0x100 masks to 0,
            // and 256 & 0xFF gives 0.
            checksum &= BYTE_MASK;
            checksum = ((256 - checksum) & BYTE_MASK);

            return checksum;
        }

        /// <summary>
        /// parse and validate a single line of Hex data
        /// </summary>
        /// <param name="hex">line of hex</param>
        public IntelHexRecord(string hex)
        {
            String = hex;
            // Lines that lack the ":" prefix or are shorter than 11 characters (":" plus two
            // digits each for count, type and checksum and four for address) are accepted
            // silently. Their Data stays null and Address stays 0.
            if (hex.StartsWith(":") && hex.Length >= MIN_RECORD_SIZE)
            {
                byte[] data = HexString.decode(hex);
                int dataLen = data[0];
                // Bytes 1 and 2 form a big-endian 16-bit address, for example 0x12,0x34 gives
                // 0x1234 (4660).
                this.Address = data[1] * 256 + data[2];
                this.RecordType = data[3];
                this.Data = new byte[dataLen];
                for (int index = 0; index < this.Data.Length; index++)
                {
                    this.Data[index] = data[4 + index];
                }
                this.Checksum = data[data.Length - 1];

                // Every data byte takes two hex characters, so a record with 16 data bytes must be
                // exactly 16*2+11 = 43 characters long.
                if (Data.Length * 2 + MIN_RECORD_SIZE != hex.Length)
                {
                    throw new InvalidOperationException(String.Format("Invalid Data Length. Expected {0} saw {1}", Data.Length * 2 + MIN_RECORD_SIZE, hex.Length));
                }
                if (RecordType != 0 &&
                    RecordType != 1 &&
                    RecordType != 2 &&
                    RecordType != 3 &&
                    RecordType != 4 &&
                    RecordType != 5)
                {
                    throw new InvalidOperationException("Invalid Record Type");
                }

                // The checksum covers every decoded byte except the stored checksum itself, that
                // is the count, address, type and data bytes.
                var copy = new byte[data.Length - 1];
                for (var i = 0; i < copy.Length; i++)
                {
                    copy[i] = data[i];
                }

                // validate checksum
                if (computeChecksum(copy) != Checksum)
                {
                    throw new InvalidOperationException("Checksum Failed");
                }
            }
        }
    }

    public class TIHexData : IntelHexData
    {
        public TIHexData(string data) : base(data) { }
        public TIHexData(string[] lines) : base(lines) { }

        protected override void Initialize(string[] hexData, long baseAddress, int memorySize)
        {
            List<IntelHexBlock> blocks = new List<IntelHexBlock>();
            IntelHexBlock block = null;
            for (int i = 0; i < hexData.Length; i++)
            {
                string data = hexData[i];
                if (data.Length == 0)
                {
                    continue;
                }
                // Each "@" line starts a separate block, even if an earlier block already used the
                // same address.
                if (data.StartsWith("@"))
                {
                    //BRINEDEX: Assume it is an address - TI format
                    block = new IntelHexBlock(HexString.decodeValue(data.Substring(1, data.Length - 1)));
                    blocks.Add(block);
                    continue;
                }
                else
                {
                    // Data that appears before any "@" line goes into one block at address 0,
                    // which is created only once.
                    if(null == block)
                    {
                        //BRINEDEX: Check if there are any instructions with out an address assigned.
                        block = new IntelHexBlock(0);
                        blocks.Add(block);
                    }

                    block.AddData(HexString.decode(data));
                }
            }

            mBlocks = blocks.ToArray();
        }
    }
}

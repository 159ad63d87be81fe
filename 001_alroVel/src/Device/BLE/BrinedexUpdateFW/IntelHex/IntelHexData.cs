using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device.BLE.BrinedexUpdateFW.IntelHex
{
    /// <summary>
    /// A firmware image as blocks of contiguous data. Parsed from Intel HEX records: data records
    /// (00) follow each other into one block while their addresses run on; extended segment (02) and
    /// linear (04) address records move the base; end of file (01) stops; other lines are skipped.
    /// </summary>
    public class IntelHexData
    {
        protected IntelHexBlock[] mBlocks = new IntelHexBlock[0];

        public IntelHexData(string data)
            : this(data.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
        {
        }

        public IntelHexData(string[] lines)
        {
            Initialize(lines.Select(l => l.Trim()).ToArray(), 0, 0);
        }

        public IntelHexData(IntelHexBlock block)
        {
            mBlocks = new[] { block };
        }

        public string Name { get; set; }

        public bool ZipFile { get; set; }

        public IntelHexBlock[] Blocks => mBlocks;

        public int Size => mBlocks.Sum(b => b.Data.Length);

        protected virtual void Initialize(string[] hexData, long baseAddress, int memorySize)
        {
            var blocks = new List<IntelHexBlock>();
            IntelHexBlock block = null;
            foreach (var line in hexData.Where(l => l.Length > 0))
            {
                var record = new IntelHexRecord(line);
                // Lines that are no record (such as a leading version line) leave Data unset.
                if (record.Data == null)
                    continue;
                switch (record.RecordType)
                {
                    case 0:
                        long address = baseAddress + record.Address;
                        if (block == null || block.EndAddress != address)
                        {
                            block = new IntelHexBlock(address);
                            blocks.Add(block);
                        }
                        block.AddData(record.Data);
                        break;
                    case 1:
                        mBlocks = blocks.ToArray();
                        return;
                    case 2:
                        baseAddress = ((record.Data[0] << 8) | record.Data[1]) * 16L;
                        break;
                    case 4:
                        baseAddress = ((long)((record.Data[0] << 8) | record.Data[1])) << 16;
                        break;
                }
            }
            mBlocks = blocks.ToArray();
        }
    }
}

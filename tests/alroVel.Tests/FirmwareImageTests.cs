/*
 * Checks that the firmware service parses Intel HEX and TI-TXT files into address blocks, and
 * rejects a bad checksum by returning null.
 */
using System;
using System.IO;
using System.Linq;
using alroVel.Device.BLE.BrinedexUpdateFW.FWService;
using Xunit;

namespace alroVel.Tests
{
    public class FirmwareImageTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a fresh instance per test and calls Dispose afterwards, so each test gets
        /// its own uniquely named temp folder, removed recursively.
        /// </summary>
        private readonly DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "alroVelFw_" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            dir.Delete(true);
        }

        private FileInfo Write(string name, params string[] lines)
        {
            var file = new FileInfo(Path.Combine(dir.FullName, name));
            // Lines are joined without a trailing newline, so the parser must accept a last line
            // with no terminator.
            File.WriteAllText(file.FullName, string.Join(Environment.NewLine, lines));
            return file;
        }

        [Fact]
        public void IntelHexAndTiTextImagesAreReadFromChosenFiles()
        {
            var service = new FirmwareService();
            // Extended linear address 0x0001, two running data records, a gap, end of file.
            var hex = service.GetFirmwareImageFromFile(Write("app.hex",
                ":020000040001F9", ":0400100001020304E2", ":0400140005060708CE", ":04002000AABBCCDDCE", ":00000001FF"));
            // The upper address 0x0001 shifted left 16 bits gives 0x10000; adding offset 0x0010
            // gives 0x10010. The record at 0x0020 leaves a gap, so it starts a second block.
            Assert.Equal(new long[] { 0x10010, 0x10020 }, hex.Blocks.Select(b => b.Address));
            // The record at 0x14 begins where the first four bytes end, so both merge into one
            // eight-byte block. Checksum E2 is 0x100 minus the byte sum 0x1E, so the E3 below
            // fails.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, hex.Blocks[0].Data);
            Assert.Equal("app.hex", hex.Name);

            // @ lines set an address, the hex lines after them are data, and q ends the file.
            var ti = service.GetFirmwareImageFromFile(Write("radio.txt", "@F000", "31 40 00 03", "B2 40 80 5A", "@FFFE", "00 F0", "q"));
            Assert.Equal(new long[] { 0xF000, 0xFFFE }, ti.Blocks.Select(b => b.Address));
            // Both data lines under @F000 run on from each other, giving one block of eight bytes.
            Assert.Equal(8, ti.Blocks[0].Data.Length);

            // A record whose checksum does not add up makes the image unusable.
            Assert.Null(service.GetFirmwareImageFromFile(Write("bad.hex", ":0400100001020304E3", ":00000001FF")));
        }
    }
}

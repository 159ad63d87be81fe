using System.IO;
using System.Linq;
using alroVel.Device.Mock;
using alroVel.Device.PedalData;
using Xunit;

namespace alroVel.Tests
{
    public class PedalDataTests
    {
        [Fact]
        public void PedalStrokeIsParsedIntoForcesOverTheRevolution()
        {
            var strokes = dravivioDeviceMockPedalData.GetData();
            var packet = dravivioPedalDataPacket.Parse(strokes[2]);
            Assert.True(packet.IsValid);
            Assert.Equal(80, packet.Info.CrankAngleStart);
            // Mean 62, first harmonic sine -94: 62 + 188 sin(angle) plus smaller terms, so the
            // push is strongest in the first half of the 32 samples and negative in the second.
            var tangential = packet.TangentialPower.TransformCoeffs(32);
            Assert.Equal(32, tangential.Length);
            Assert.True(tangential.Take(16).Average() > 150 && tangential.Skip(16).Average() < 0);
            // The radial harmonics cancel over a revolution, leaving the mean of 20.
            Assert.Equal(20, packet.RadialPower.TransformCoeffs(32).Average(), 6);

            // The raw stroke is kept for the activity with the training time it arrived at.
            packet.BlePacket.SetElapsedTime(60000);
            Assert.True(packet.BlePacket.ElapsedTimeValid);
            var buffer = new MemoryStream();
            packet.BlePacket.WriteTo(new BinaryWriter(buffer));
            Assert.Equal(4 + 1 + 3 + strokes[2].Length, buffer.Length);
        }

        [Fact]
        public void BrokenStrokesAreRefused()
        {
            Assert.Throws<dravivioPedalDataParseException>(() => dravivioPedalDataPacket.Parse(new byte[14]));
            var noTangential = dravivioDeviceMockPedalData.GetData()[0];
            noTangential[dravivioPedalDataPacket.INFO_LENGTH] = 0x7F;
            Assert.Throws<dravivioPedalDataParseException>(() => dravivioPedalDataPacket.Parse(noTangential));
            // A stroke older than the training itself gets no valid time.
            var packet = dravivioPedalDataPacket.Parse(dravivioDeviceMockPedalData.GetData()[0]);
            System.Threading.Thread.Sleep(30);
            packet.BlePacket.SetElapsedTime(5);
            Assert.False(packet.BlePacket.ElapsedTimeValid);
        }
    }
}

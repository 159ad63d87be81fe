using System.Collections.Generic;
using alroVel.Device.PedalData;

namespace alroVel.Device.Mock
{
    /// <summary>
    /// Sample pedal strokes of a rider at about 300 W, one buffer per stroke in the layout that
    /// dravivioPedalDataPacket.Parse reads: info frame, tangential and radial coefficients.
    /// </summary>
    public static class dravivioDeviceMockPedalData
    {
        public const int SAMPLES = 9;

        public static List<byte[]> GetData()
        {
            var data = new List<byte[]>(SAMPLES);
            for (int i = 0; i < SAMPLES; i++)
            {
                var packet = new List<byte>();
                packet.AddRange(Info((ushort)(i * 40)));
                // Force mostly in the down stroke: mean, then the first harmonics.
                packet.AddRange(Coefficients(dravivioPedalDataPacketType.TangentialPower,
                    new[] { 60 + i, 0, 0, -90 - 2 * i, -15, 0, 0, 5, 2, 0, 0, 0 }));
                packet.AddRange(Coefficients(dravivioPedalDataPacketType.RadialPower,
                    new[] { 20, 0, 30 + i, 0, 0, -10, 4, 0, 0, 0, 0, 0 }));
                data.Add(packet.ToArray());
            }
            return data;
        }

        private static byte[] Info(ushort crankAngleStart)
        {
            var frame = new byte[dravivioPedalDataPacket.INFO_LENGTH];
            frame[0] = (byte)dravivioPedalDataPacketType.GeneralInfo;
            frame[3] = (byte)crankAngleStart;
            frame[4] = (byte)(crankAngleStart >> 8);
            return frame;
        }

        /// <summary>
        /// Exponent 0 in byte 1, then each pair of 12-bit values packed into three bytes.
        /// </summary>
        private static byte[] Coefficients(dravivioPedalDataPacketType type, int[] coeffs)
        {
            var frame = new byte[dravivioPedalDataPacket.COEFFICIENTS_LENGTH];
            frame[0] = (byte)type;
            for (int i = 0, pos = 2; i < coeffs.Length; i += 2, pos += 3)
            {
                frame[pos] = (byte)coeffs[i];
                frame[pos + 1] = (byte)(((coeffs[i] >> 8) & 0x0F) | ((coeffs[i + 1] & 0x0F) << 4));
                frame[pos + 2] = (byte)(coeffs[i + 1] >> 4);
            }
            return frame;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device.PedalData
{
    /// <summary>
    /// One pedal stroke: the info frame (crank angle) and the tangential and radial force
    /// coefficients. Frames are told apart by their type byte.
    /// </summary>
    public class dravivioPedalDataPacket : IValidatable
    {
        public const int INFO_LENGTH = 13;
        public const int COEFFICIENTS_LENGTH = 20;

        /// <summary>
        /// A stroke older than this no longer describes the rider's pedalling.
        /// </summary>
        public static readonly TimeSpan VALID_TIME = TimeSpan.FromSeconds(3);

        public dravivioPedalDataPacket(dravivioBlePedalDataPacket blePacket)
        {
            BlePacket = blePacket;
            var info = blePacket.Frames.FirstOrDefault(f => f != null && f.Length == INFO_LENGTH);
            if (info == null)
                throw new dravivioPedalDataParseException("missing info packet");
            Info = dravivioPedalDataInfoPacket.Parse(info);
            TangentialPower = dravivioPedalDataCoefficientsPacket.Parse(dravivioPedalDataPacketType.TangentialPower, FindFrame(dravivioPedalDataPacketType.TangentialPower));
            RadialPower = dravivioPedalDataCoefficientsPacket.Parse(dravivioPedalDataPacketType.RadialPower, FindFrame(dravivioPedalDataPacketType.RadialPower));
        }

        private byte[] FindFrame(dravivioPedalDataPacketType type)
        {
            return BlePacket.Frames.FirstOrDefault(f => f != null && f.Length == COEFFICIENTS_LENGTH && f[0] == (byte)type);
        }

        /// <summary>
        /// Splits a stroke sent as one buffer: a 13-byte info frame followed by 20-byte
        /// coefficient frames.
        /// </summary>
        public static dravivioPedalDataPacket Parse(byte[] data)
        {
            if (data == null || data.Length < INFO_LENGTH || (data.Length - INFO_LENGTH) % COEFFICIENTS_LENGTH != 0)
                throw new dravivioPedalDataParseException(String.Format("wrong pedal data length: {0}", data?.Length));
            var frames = new List<byte[]> { data.Take(INFO_LENGTH).ToArray() };
            for (int pos = INFO_LENGTH; pos < data.Length; pos += COEFFICIENTS_LENGTH)
                frames.Add(data.Skip(pos).Take(COEFFICIENTS_LENGTH).ToArray());
            return new dravivioPedalDataPacket(new dravivioBlePedalDataPacket(frames, DateTime.Now));
        }

        public dravivioBlePedalDataPacket BlePacket { get; private set; }

        public dravivioPedalDataInfoPacket Info { get; private set; }

        public dravivioPedalDataCoefficientsPacket TangentialPower { get; set; }

        public dravivioPedalDataCoefficientsPacket RadialPower { get; set; }

        public bool IsValid => DateTime.Now.Subtract(BlePacket.ReceivedTime) < VALID_TIME;
    }
}

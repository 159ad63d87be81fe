/*
 * Validates a general-info pedal-data packet by length and type byte, then decodes only the crank
 * start angle.
 */
using System;

namespace alroVel.Device.PedalData
{
	public class dravivioPedalDataInfoPacket
	{
		internal dravivioPedalDataInfoPacket() { }

		public static dravivioPedalDataInfoPacket Parse(byte[] data)
		{
			if (data == null || data.Length != dravivioPedalDataPacket.INFO_LENGTH)
				throw new dravivioPedalDataParseException(String.Format("wrong info packet length: {0}", data?.Length));
			var result = new dravivioPedalDataInfoPacket();
			var packetType = (dravivioPedalDataPacketType) data[0];
			if (packetType != dravivioPedalDataPacketType.GeneralInfo)
				throw new dravivioPedalDataParseException(String.Format("not info packet: {0}", packetType));
			// Read from offset 3 by BitConverterHelper.ToUInt16; bytes 1 and 2 are not decoded.
			result.CrankAngleStart = BitConverterHelper.ToUInt16(data, 3);
			return result;
		}

		public ushort CrankAngleStart { get; internal set; }
	}
}

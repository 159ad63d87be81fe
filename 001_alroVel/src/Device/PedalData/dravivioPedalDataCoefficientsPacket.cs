/*
 * Decodes a fixed-length pedal-data coefficients packet into an exponent and twelve integer
 * coefficients. It then expands them into a zero-padded array of doubles scaled by a power of four
 * and runs a real FFT over that array. The Scaled subclass reuses the parsed values and multiplies
 * the FFT output by one more factor.
 */
using System;

namespace alroVel.Device.PedalData
{
	public class dravivioPedalDataCoefficientsPacket
	{
		private const int N_COEFFS = 6;

		protected const int N_TRANSFORMED = 32;

		internal dravivioPedalDataCoefficientsPacket() { }
		/// <summary>
		/// Throws dravivioPedalDataParseException when the array is null or the wrong length, or
		/// when byte 0 is not the expected packet type.
		/// </summary>
		public static dravivioPedalDataCoefficientsPacket Parse(dravivioPedalDataPacketType expectedType, byte[] data)
		{
			if (data == null || data.Length != dravivioPedalDataPacket.COEFFICIENTS_LENGTH)
				throw new dravivioPedalDataParseException(String.Format("wrong coefficient packet length: {0}", data?.Length));
			var result = new dravivioPedalDataCoefficientsPacket();
			var packetType = (dravivioPedalDataPacketType)data[0];
			if (packetType != expectedType)
				throw new dravivioPedalDataParseException(String.Format("expected packet type: {0}, actual: {1}", expectedType, packetType));
			result.Exponent = BitConverterHelper.GetInt4High(data[1]);
			result.Coeffs = new int[2 * N_COEFFS];
			int dataPos = 2;
			// Each coefficient pair takes three bytes. For pair k, the low read starts at 2+3k and
			// the high read at 3+3k, so pairs begin at offsets 2, 5, ..., 17.
			for (int i = 0; i < result.Coeffs.Length; i += 2)
			{
				result.Coeffs[i] = BitConverterHelper.GetInt12Low(data, dataPos);
				dataPos++;
				result.Coeffs[i + 1] = BitConverterHelper.GetInt12High(data, dataPos);
				dataPos += 2;
			}
			return result;
		}

		public int Exponent { get; internal set; }

		public int[] Coeffs { get; internal set; }

		/// <summary>
		/// count must be at least Coeffs.Length, and slots past the coefficients stay 0. Scale is
		/// 2^(2·Exponent): Exponent -3 gives 1/64, so 640 becomes 10.
		/// </summary>
		public double[] GetScaledCoeffs(int count = N_TRANSFORMED)
		{
			Preconditions.CheckArgument(count >= Coeffs.Length);
			double scale = Math.Pow(2, Exponent * 2);
			var result = new double[count];
			for (int i = Coeffs.Length - 1; i >= 0; i--)
			{
				result[i] = Coeffs[i] * scale;
			}
			return result;
		}


		public virtual double[] TransformCoeffs(int count = N_TRANSFORMED)
		{
			// The FFT runs in place, so the returned array is the padded input itself.
			var cx = GetScaledCoeffs(count);
			var fft = new LomontFFT(-1, -1);
			fft.RealFFT(cx, false);
			return cx;
		}


	}

	class dravivioPedalDataCoefficientsPacketScaled : dravivioPedalDataCoefficientsPacket
	{
		private readonly double scale;
		
		internal dravivioPedalDataCoefficientsPacketScaled(dravivioPedalDataCoefficientsPacket packet, double scale)
		{
			this.Exponent = packet.Exponent;
			// Shares the source packet's Coeffs array rather than copying it.
			this.Coeffs = packet.Coeffs;
			this.scale = scale;
		}

		public override double[] TransformCoeffs(int count = N_TRANSFORMED)
		{
			var raw = base.TransformCoeffs(count);
			for (int i = 0; i < raw.Length; i++)
			{
				raw[i] = raw[i] * this.scale;
			}
			return raw;			
		}
	}
}

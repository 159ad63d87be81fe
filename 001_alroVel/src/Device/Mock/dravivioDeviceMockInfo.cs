/*
 * Carries the settings of a simulated device. Power is the target that dravivioDeviceMock steps
 * its readings around, and a negative value makes it report Disconnected.
 */
using System.Xml.Serialization;

namespace alroVel.Device.Mock
{
	public class dravivioDeviceMockInfo : dravivioDeviceInfo
	{
		private int _power = 150;

		private dravivioDeviceConnectionInterface _connectionInterface;

		public override dravivioDeviceConnectionInterface ConnectionInterface
		{
			get
			{
				return _connectionInterface;
			}
		}

		/// <summary>
		/// Because DefaultValue is 150, the XML serializer omits Power when it equals 150, and the
		/// field starts at 150 to match.
		/// </summary>
		[XmlElement]
		[System.ComponentModel.DefaultValue(150)]
		public int Power
		{
			get
			{
				return _power;
			}
			set
			{
				_power = value;
			}
		}

		public dravivioDeviceMockInfo()
		{
			_connectionInterface = base.ConnectionInterface;
		}

		public dravivioDeviceMockInfo(dravivioDeviceConnectionInterface connectionInterface)
		{
			_connectionInterface = connectionInterface;
		}

		public override string ToString()
		{
			return "MOCK test device";
		}
	}
}

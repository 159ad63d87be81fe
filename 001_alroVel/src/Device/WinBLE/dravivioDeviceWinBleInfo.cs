/*
 * Holds the name and advertised services of one WinBLE device for XML storage, and reports them
 * through the BLE info interface.
 */
using alroVel.Device.BLE;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Device.WinBLE
{
	/// <summary>
	/// @brief Information class about BLE device. Serialized for storage
	/// </summary>
	public class dravivioDeviceWinBleInfo : dravivioDeviceInfo, dravivioIBLEInfo
	{
		private string deviceName;
		public string DeviceName
		{
			get
			{
				return deviceName;
			}

			set
			{
				deviceName = value;
			}
		}

		/// <summary>
		/// Computed rather than stored, so it is excluded from XML.
		/// </summary>
		[XmlIgnore]
		public override dravivioDeviceConnectionInterface ConnectionInterface
		{
			get
			{
				return dravivioDeviceConnectionInterface.WinBLE;
			}
		}

        /// <summary>
        /// Get-only property; XmlSerializer fills it on load by adding items to the existing list.
        /// </summary>
        [XmlArray]
        public List<dravivioDeviceWinBLEService> SupportedServices {
            get {
                return services;
            }
        }

        private List<dravivioDeviceWinBLEService> services = new List<dravivioDeviceWinBLEService>();

        public override string ToString() {
            return DeviceName;
        }


        #region dravivioIBLEInfo Members

        /// <summary>
        /// Guid.Parse runs lazily on enumeration and throws if a ServiceGUID string is malformed.
        /// </summary>
        public IEnumerable<Guid> Services {
            get { 
                return from a in services 
                select   Guid.Parse(a.ServiceGUID); 
            }
        }

        /// <summary>
        /// Takes the last 12 characters of IDValue as six two-character pairs and joins them in
        /// reverse order with dashes. For example, an ID ending in AABBCCDDEEFF gives
        /// FF-EE-DD-CC-BB-AA. IDs of 12 characters or fewer fall back to the base result.
        /// </summary>
        public override string GetActivityStatisticID() {
            if (DeviceID.IDValue.Length > 12) {
                String id = DeviceID.IDValue.Substring(DeviceID.IDValue.Length - 12);
                return String.Format("{5}-{4}-{3}-{2}-{1}-{0}", id.Substring(0, 2), id.Substring(2, 2), id.Substring(4, 2), id.Substring(6, 2), id.Substring(8, 2), id.Substring(10, 2));
            }
            return base.GetActivityStatisticID();
        }

        #endregion
    }
}

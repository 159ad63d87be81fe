/*
 * Describes one readable piece of device information: a display name, the device command that
 * reads it, and the value once read. RefreshFromDevice builds a task that runs the command; on a
 * successful non-null answer it stores Value and marks the item Accessible. UserReadableValues
 * then turns Value into name and text pairs. The subclasses reuse the read and change only how the
 * raw value is shown, for example by splitting PnP bytes or formatting an address.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using alroVel.Device.Command;
using alroVel.Device.Model;

namespace alroVel.Device.Contoller.DeviceInformation
{
    /// <summary>
    /// One piece of device information, read from the device by a command. It is accessible once
    /// the device has answered it.
    /// </summary>
    public class dravivioDeviceInformationItem
    {
        /// <summary>
        /// Each read waits at most one second for the device.
        /// </summary>
        private static readonly TimeSpan READ_TIMEOUT = TimeSpan.FromSeconds(1);

        /// <summary>
        /// The name is the enum name with underscores as spaces: Serial_Number shows as Serial
        /// Number.
        /// </summary>
        public dravivioDeviceInformationItem(dravivioDeviceInformationType type)
            : this(type.ToString().Replace('_', ' '), CommandFor(type))
        {
        }

        protected dravivioDeviceInformationItem(string name, dravivioDeviceCommandType commandType)
        {
            Name = name;
            CommandType = commandType;
        }

        public string Name { get; private set; }

        public dravivioDeviceCommandType CommandType { get; private set; }

        public bool Accessible { get; private set; }

        protected object Value { get; private set; }

        /// <summary>
        /// An unstarted task that reads the value; a device without the command leaves the item
        /// inaccessible.
        /// </summary>
        public Task RefreshFromDevice(dravivioDevice dev)
        {
            // The task is created unstarted, so the caller must start it. An unsupported command,
            // a failure or a null result leaves Value and Accessible as they were.
            return new Task(() =>
            {
                if (dev == null || !dev.SupportCommandType(CommandType))
                    return;
                var res = new dravivioDeviceCommand(CommandType).StartOnDeviceSynchronously(dev, READ_TIMEOUT);
                if (res == null || !res.Success || res.ReturnedValue == null)
                    return;
                Value = res.ReturnedValue;
                Accessible = true;
            });
        }

        /// <summary>
        /// The base formatting gives one row with the name and Value as text.
        /// </summary>
        public virtual IEnumerable<dravivioDeviceInformationDisplayItem> UserReadableValues
        {
            get { return new[] { new dravivioDeviceInformationDisplayItem(Name, Convert.ToString(Value)) }; }
        }

        private static dravivioDeviceCommandType CommandFor(dravivioDeviceInformationType type)
        {
            switch (type)
            {
                case dravivioDeviceInformationType.Manufacturer_Name: return dravivioDeviceCommandType.GetManufacturerName;
                case dravivioDeviceInformationType.Model_Number: return dravivioDeviceCommandType.GetModelNumber;
                case dravivioDeviceInformationType.Serial_Number: return dravivioDeviceCommandType.GetSerialNumber;
                case dravivioDeviceInformationType.Hardware_Revision: return dravivioDeviceCommandType.GetHardwareRevision;
                case dravivioDeviceInformationType.Firmware_Revision: return dravivioDeviceCommandType.GetFirmwareRevision;
                // Every type not listed above reads the software revision.
                default: return dravivioDeviceCommandType.GetSoftwareRevision;
            }
        }
    }

    /// <summary>
    /// PnP ID: vendor id source, vendor id, product id and product version, little-endian.
    /// </summary>
    public class dravivioDevInfoItemPnP : dravivioDeviceInformationItem
    {
        public dravivioDevInfoItemPnP() : base("PnP ID", dravivioDeviceCommandType.GetPnP_ID)
        {
        }

        public override IEnumerable<dravivioDeviceInformationDisplayItem> UserReadableValues
        {
            get
            {
                var data = Value as byte[];
                // Anything but an array of at least 7 bytes yields no rows; byte 0 is never shown.
                if (data == null || data.Length < 7)
                    return new dravivioDeviceInformationDisplayItem[0];
                // Each field is two bytes, low byte first: bytes 3 and 4 of 0x34, 0x12 show as
                // Product ID 0x1234, the same value the update controller uses as devFamily.
                return new[]
                {
                    new dravivioDeviceInformationDisplayItem("Vendor ID", String.Format("0x{0:X4}", data[1] | data[2] << 8)),
                    new dravivioDeviceInformationDisplayItem("Product ID", String.Format("0x{0:X4}", data[3] | data[4] << 8)),
                    new dravivioDeviceInformationDisplayItem("Product Version", String.Format("0x{0:X4}", data[5] | data[6] << 8))
                };
            }
        }
    }

    public class dravivioDevInfoBattery : dravivioDeviceInformationItem
    {
        public dravivioDevInfoBattery() : base("Battery", dravivioDeviceCommandType.GetBatteryStatus)
        {
        }

        public override IEnumerable<dravivioDeviceInformationDisplayItem> UserReadableValues
        {
            // A value of 80 shows as 80 %.
            get { return new[] { new dravivioDeviceInformationDisplayItem(Name, Value + " %") }; }
        }
    }

    /// <summary>
    /// Bluetooth device address, most significant byte first.
    /// </summary>
    public class dravivioDevInfoBDA : dravivioDeviceInformationItem
    {
        public dravivioDevInfoBDA() : base("Address", dravivioDeviceCommandType.GetBDA)
        {
        }

        public override IEnumerable<dravivioDeviceInformationDisplayItem> UserReadableValues
        {
            // Bytes keep the order they were read in, joined by colons instead of dashes. The cast
            // and BitConverter.ToString need a byte array, so this is only for an accessible item.
            get { return new[] { new dravivioDeviceInformationDisplayItem(Name, BitConverter.ToString((byte[])Value).Replace('-', ':')) }; }
        }
    }

    public class dravivioDevInfoSensorLocation : dravivioDeviceInformationItem
    {
        /// <summary>
        /// Values of the Bluetooth sensor location characteristic.
        /// </summary>
        public enum SensorLocationType : byte
        {
            Other = 0,
            LeftCrank = 5,
            RightCrank = 6,
            LeftPedal = 7,
            RightPedal = 8,
            RearWheel = 12,
            RearHub = 13,
            Chest = 14,
            ChainRing = 16
        }

        public dravivioDevInfoSensorLocation() : base("Sensor Location", dravivioDeviceCommandType.GetSensorLocation)
        {
        }

        public override IEnumerable<dravivioDeviceInformationDisplayItem> UserReadableValues
        {
            // Value must be a boxed byte; a code with no enum name shows as its number, so 5 gives
            // LeftCrank and 9 gives 9.
            get { return new[] { new dravivioDeviceInformationDisplayItem(Name, ((SensorLocationType)(byte)Value).ToString()) }; }
        }
    }
}

/*
 * Holds the identifiers that the BLE device code matches against: one vendor ID, one-byte product
 * IDs, and Guid values for GATT services and their characteristics. Nothing here runs or keeps
 * state. Controllers such as the Elite and Kinetic Smart classes pass these values to their write
 * delegate and compare incoming characteristic Guids with them. Standard services use the
 * Bluetooth Base UUID form, while many characteristic entries use a zero-filled form, so a
 * comparison only matches a Guid built the same way.
 */
using alroVel.Device.Command;
using alroVel.Device.PageReader.BLE;
using System;

namespace alroVel.Device.BLE
{
    /// <summary>
    /// Static holder with no instances; the vendor ID needs 16 bits, while each product ID is typed
    /// as byte and so must fit in 0..255.
    /// </summary>
    public static class BleApi
    {

        /// <summary>
        /// BRINEDEX VENDOR
        /// </summary>
        public const ushort VID_Brinedex = 0x22BB;

        /// <summary>
        /// POWERTAP
        /// </summary>
        public const byte PID_PowerTapHub = 0x0B;

        /// <summary>
        /// POWERBEAM
        /// </summary>
        public const byte PID_PowerBeam = 0x0E;

        /// <summary>
        /// DIRECT CONNECT INDOOR CYCLE TRAINER
        /// </summary>
        public const byte PID_IndoorCycle = 0x0F;

        /// <summary>
        /// POWERTAP
        /// </summary>
        public const byte PID_PowerTapDualHub = 0x10;

        /// <summary>
        /// POWERTAP
        /// </summary>
        public const byte PID_PowerTapChainRing = 0x11;

        /// <summary>
        /// POWERTAP
        /// </summary>
        public const byte PID_PowerTapPedal = 0x12;

        /// <summary>
        /// GPS
        /// </summary>
        public const byte PID_JouleGpsPlus = 0x13;

        /// <summary>
        /// TALRODOR
        /// </summary>
        public const byte PID_DualModeSpeedCad = 0x15;

        /// <summary>
        /// TALRODOR
        /// </summary>
        public const byte PID_PowerCalDuo = 0x16;


        #region GUIDS

        /// <summary>
        /// Guid can't be const, so these are static fields compared with ==. Standard services put
        /// their 16-bit assigned number in the first field of the Bluetooth Base UUID,
        /// xxxxxxxx-0000-1000-8000-00805f9b34fb, so 180D here becomes
        /// 0000180D-0000-1000-8000-00805f9b34fb.
        /// </summary>
        public static Guid GUID_HEARTRATE = new Guid("{0000180D-0000-1000-8000-00805f9b34fb}");
        /// <summary>
        /// Holds the same value as GUID_DEVICE_INFO_SERVICE below, so either name matches that
        /// service and a lookup keyed by Guid can't tell them apart.
        /// </summary>
        public static Guid GUID_DEVINFO = new Guid("{0000180A-0000-1000-8000-00805f9b34fb}");
        public static Guid GUID_COMBO = new Guid("{00001816-0000-1000-8000-00805f9b34fb}");
        public static Guid GUID_POWER = new Guid("{00001818-0000-1000-8000-00805f9b34fb}");
        /// <summary>
        /// Vendor-specific services use full 128-bit values and are not in the Bluetooth Base UUID
        /// form.
        /// </summary>
        public static Guid GUID_POWERBEAM = new Guid("{c0f4013a-a837-4165-bab9-654ef70747c6}");
        public static Guid GUID_KICKER = new Guid("{a026ee01-0a7d-4ab3-97fa-f1500f9feb8b}");
        public static Guid GUID_REMOTECONTROL = new Guid("{6e400001-b5a3-f393-e0a9-e50e24dcca9e}");
        public static Guid GUID_BRARELIO_VORTEX = new Guid("{669AA305-0C08-969E-E211-86AD5062675F}");
        public static Guid GUID_BRARELIO_FEC = new Guid("{6E40FEC1-B5A3-F393-E0A9-E50E24DCCA9E}");
        public static Guid GUID_SRM_TRAINER = new Guid("{0000ff00-0000-1000-8000-00805f9b34fb}");
        public static Guid GUID_ELITE_TRAINER = new Guid("{347B0001-7635-408B-8918-8FF3949CE592}");
        public static Guid GUID_TALRODOR_BOOTLOADER = new Guid("{B86A722B-D89E-44FB-B9D8-F4C5C7861A22}");

        /// <summary>
        /// Battery and device information services, both in Base UUID form; the second repeats
        /// GUID_DEVINFO's value.
        /// </summary>
        public static Guid GUID_BATTERY_SERVICE = new Guid("{0000180F-0000-1000-8000-00805f9b34fb}");
        public static Guid GUID_DEVICE_INFO_SERVICE = new Guid("{0000180A-0000-1000-8000-00805f9b34fb}");

        /// <summary>
        /// The two Kinetic services differ only in the third hex digit of the first field (0100 vs
        /// 0200), and their characteristics below follow the same prefixes: E94101xx belongs to the
        /// in-ride service, E94102xx to the smart one.
        /// </summary>
        public static Guid GUID_KINETIC_IN_RIDE_POWERSERVICE = new Guid("{E9410100-B434-446B-B5CC-36592FC4C724}");
        public static Guid GUID_KINETIC_SMART_POWERSERVICE = new Guid("{E9410200-B434-446B-B5CC-36592FC4C724}");

        /// <summary>
        /// The Elite brake characteristic, 347B0010, shares every field but the first with
        /// GUID_ELITE_TRAINER, which is how it sits under that service.
        /// </summary>
        public static Guid GUID_CHAR_ELITE_BRAKE = new Guid("{347B0010-7635-408B-8918-8FF3949CE592}");
        public static Guid GUID_CHAR_ELITE_OUTOFRANGE = new Guid("{347B0011-7635-408B-8918-8FF3949CE592}");
        public static Guid GUID_CHAR_KICKER = new Guid("{a026e005-0a7d-4ab3-97fa-f1500f9feb8b}");
        public static Guid GUID_CHAR_POWERBEAM = new Guid("{ca31a533-a858-4dc7-a650-fdeb6dad4c14}");
        /// <summary>
        /// From here the standard characteristics keep the 16-bit number in the first field but set
        /// every other field to zero, unlike the Base UUID services above, so 0x2A37 becomes
        /// 00002a37-0000-0000-0000-000000000000 and only equals a Guid built in that zero-filled
        /// form.
        /// </summary>
        public static Guid GUID_CHAR_HRM = new Guid("{00002a37-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_COMBO = new Guid("{00002a5B-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_SensorLocation = new Guid("{00002A5D-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_TEMPERATURE = new Guid("{00002A1C-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_POWER = new Guid("{00002a63-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_POWERPOINT = new Guid("{00002a66-0000-0000-0000-000000000000}");
        /// <summary>
        /// RX ends its first field in 3 and TX in 2, one digit apart, both under
        /// GUID_REMOTECONTROL's 6e400001 service.
        /// </summary>
        public static Guid GUID_CHAR_REMOTECONTROL_RX = new Guid("{6e400003-b5a3-f393-e0a9-e50e24dcca9e}");
        public static Guid GUID_CHAR_REMOTECONTROL_TX = new Guid("{6e400002-b5a3-f393-e0a9-e50e24dcca9e}");
        /// <summary>
        /// READ is FEC2 and WRITE is FEC3, both sharing their service's tail, with the service
        /// itself at FEC1.
        /// </summary>
        public static Guid GUID_CHAR_BRARELIO_FEC_READ = new Guid("{6E40FEC2-B5A3-F393-E0A9-E50E24DCCA9E}");
        public static Guid GUID_CHAR_BRARELIO_FEC_WRITE = new Guid("{6E40FEC3-B5A3-F393-E0A9-E50E24DCCA9E}");
        /// <summary>
        /// The SRM entries use the same zero-filled form as the standard characteristics above.
        /// </summary>
        public static Guid GUID_CHAR_SRM_WORKMODE = new Guid("{0000ff02-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_SRM_KEYEVENT = new Guid("{0000ff03-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_SRM_MOTORPOS = new Guid("{0000fff1-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_SRM_AUTOOFFSET = new Guid("{0000ff42-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_SRM_OFFSET = new Guid("{0000ff41-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_SRM_AUTOSLOPE = new Guid("{0000ff44-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_SRM_GEAR = new Guid("{0000ff46-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_SRM_POWER = new Guid("{0000fff6-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_SRM_HRM = new Guid("{0000fff7-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_SRM_CADENCE = new Guid("{0000fff4-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_SRM_CIRCUMFERENCE = new Guid("{0000ffd6-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_SRM_POWERMETERID = new Guid("{0000ff31-0000-0000-0000-000000000000}");

        /// <summary>
        /// Within the in-ride service the control point is 0102 and the config is 0104, while the
        /// smart service below puts config at 0202 and control point at 0203, so the two groups are
        /// not interchangeable by suffix.
        /// </summary>
        public static Guid GUID_CHAR_KINETIC_ConfigUuid = new Guid("{E9410104-B434-446B-B5CC-36592FC4C724}");
        public static Guid GUID_CHAR_KINETIC_ControlPointUuid = new Guid("{E9410102-B434-446B-B5CC-36592FC4C724}");
        public static Guid GUID_CHAR_KINETIC_PowerUuid = new Guid("{E9410101-B434-446B-B5CC-36592FC4C724}");

        public static Guid GUID_CHAR_KINETIC_SMART_ConfigUuid = new Guid("{E9410202-B434-446B-B5CC-36592FC4C724}");
        public static Guid GUID_CHAR_KINETIC_SMART_ControlPointUuid = new Guid("{E9410203-B434-446B-B5CC-36592FC4C724}");
        public static Guid GUID_CHAR_KINETIC_SMART_PowerUuid = new Guid("{E9410201-B434-446B-B5CC-36592FC4C724}");

        /// <summary>
        /// Device information and battery characteristics, again zero-filled after the 16-bit
        /// number.
        /// </summary>
        public static Guid GUID_CHAR_PnP_ID = new Guid("{00002a50-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_FIRMWARE_REVISION = new Guid("{00002a26-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_HARDWARE_REVISION = new Guid("{00002a27-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_SOFTWARE_REVISION = new Guid("{00002a28-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_BATERRY_STATUS = new Guid("{00002a19-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_MANUFACTURER_NAME = new Guid("{00002a29-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_MODEL_NUMBER = new Guid("{00002a24-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_MODEL_SYSTEMID = new Guid("{00002a23-0000-0000-0000-000000000000}");
        public static Guid GUID_CHAR_SERIAL_NUMBER = new Guid("{00002a25-0000-0000-0000-000000000000}");

        public static Guid GUID_CHAR_TALRODOR_BOOTLOADER = new Guid("{B86A722C-D89E-44FB-B9D8-F4C5C7861A22}");

        /// <summary>
        /// Guid parsing ignores case, so this equals GUID_CHAR_POWERBEAM, and a check against
        /// either name matches the same characteristic.
        /// </summary>
        public static Guid GUID_CHAR_TALRODOR_CONTROLPOINT = new Guid("{CA31A533-A858-4DC7-A650-FDEB6DAD4C14}");

        /// <summary>
        /// Service a2 and characteristics a3 through a9 differ only in the last byte of the first
        /// field.
        /// </summary>
        public static Guid GUID_JouleGpsPlusService = new Guid("{f0b986a2-6cac-4c99-9089-4b0a1df45002}");
        public static Guid GUID_CHAR_JouleGPSRx = new Guid("{f0b986a3-6cac-4c99-9089-4b0a1df45002}");
        public static Guid GUID_CHAR_JouleGPSTx = new Guid("{f0b986a4-6cac-4c99-9089-4b0a1df45002}");
        public static Guid GUID_CHAR_JouleGPSHostname = new Guid("{f0b986a5-6cac-4c99-9089-4b0a1df45002}");
        public static Guid GUID_CHAR_JouleGPS_HRS = new Guid("{f0b986a6-6cac-4c99-9089-4b0a1df45002}");
        public static Guid GUID_CHAR_JouleGPS_CSC = new Guid("{f0b986a7-6cac-4c99-9089-4b0a1df45002}");
        public static Guid GUID_CHAR_JouleGPS_CPM = new Guid("{f0b986a8-6cac-4c99-9089-4b0a1df45002}");
        public static Guid GUID_CHAR_JouleGPSRemote = new Guid("{f0b986a9-6cac-4c99-9089-4b0a1df45002}");

        public static Guid GUID_CHAR_AdvancePedalData = new Guid("{FF638A5C-3261-4113-A05F-0D260A9D3D45}");

        /// <summary>
        /// Source: http://developer.nordicsemi.com/nRF5_SDK/nRF51_SDK_v4.x.x/doc/html/group___s_e_r_v_i_c_e__d_f_u.html
        /// </summary>
        public static Guid GUID_NORDIC_DFU_Service = new Guid("{00001530-1212-EFDE-1523-785FEABCD123}");
        /// <summary>
        /// The control point, packet and version characteristics share the DFU service's tail and
        /// change only the first field.
        /// </summary>
        public static Guid GUID_CHAR_NORDIC_DFU_ControlPoint = new Guid("{00001531-1212-EFDE-1523-785FEABCD123}");
        public static Guid GUID_CHAR_NORDIC_DFU_Packet = new Guid("{00001532-1212-EFDE-1523-785FEABCD123}");
        public static Guid GUID_CHAR_NORDIC_DFU_Version = new Guid("{00001534-1212-EFDE-1523-785FEABCD123}");

        /// <summary>
        /// The Kettler service is 638AF000; each characteristic keeps the same tail and uses a
        /// 638A1xxx first field.
        /// </summary>
        public static Guid GUID_KETTLER_Service = new Guid("{638AF000-7BDE-3E25-FFC5-9DE9B2A0197A}");
        public static Guid GUID_CHAR_KETTLER_Session_Key = new Guid("{638A1104-7BDE-3E25-FFC5-9DE9B2A0197A}");
        public static Guid GUID_CHAR_KETTLER_Secured_Command = new Guid("{638A1105-7BDE-3E25-FFC5-9DE9B2A0197A}");
        public static Guid GUID_CHAR_KETTLER_Target_Power = new Guid("{638A100E-7BDE-3E25-FFC5-9DE9B2A0197A}");
        public static Guid GUID_CHAR_KETTLER_Gear = new Guid("{638A100C-7BDE-3E25-FFC5-9DE9B2A0197A}");
        public static Guid GUID_CHAR_KETTLER_Speed = new Guid("{638A1004-7BDE-3E25-FFC5-9DE9B2A0197A}");
        public static Guid GUID_CHAR_KETTLER_Buttons = new Guid("{638A1010-7BDE-3E25-FFC5-9DE9B2A0197A}");

        #endregion


    }
}

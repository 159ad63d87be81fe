/*
 * Holds one firmware version number and the firmware component it belongs to. It is either parsed
 * from an element of the "vers" array that FirmwareService.GetAllVersionNumbersForDevice receives,
 * or built directly from a type and number. CurrentVersion is set by callers and is not read from
 * JSON; LogUpdateResult sends it as "vers" and sends Version as "vnew", so set it before logging
 * an update.
 */
using System;
using System.Net.Json;
using alroVel.Api;

namespace alroVel.Device.BLE.BrinedexUpdateFW.FWService
{
    /// <summary>
    /// Firmware version information data
    /// </summary>
    public class VersionInfo
    {
        const string KEY_Version = "vers";
        const string KEY_Type = "type";

        const string TYPE_RadioSoftdevice = "Radio Softdevice";
        const string TYPE_RadioBootloader = "Radio Bootloader";
        const string TYPE_RadioApplication = "Radio Application";
        const string TYPE_McuBootloader = "MCU Bootloader";
        const string TYPE_McuApplication = "Application";

        public double Version { get; private set; }

        public FirmwareType FirmwareType { get; private set; }

        // this is a "current" firmware version (on device) local field so it can be easily migrated with FW meta-data
        public double CurrentVersion { get; set; }
        
        public VersionInfo(JsonObjectCollection json)
        {
            // A missing "type" key becomes 0 and is cast without validation, as is any unknown
            // number.
            this.FirmwareType = (FirmwareType)json.GetInt(KEY_Type, 0);
            this.Version = json.GetDouble(KEY_Version, 0);
        }

        public VersionInfo(FirmwareType fwType, double version)
        {
            this.FirmwareType = fwType;
            this.Version = version;
        }

        public string FirmwareTypeName
        {
            get
            {
                // Any type outside the five cases below, including unnamed values produced by the
                // cast in the JSON constructor, falls through and yields null, so callers must
                // handle a missing label.
                switch (this.FirmwareType)
                {
                    case FirmwareType.MCU:
                        return TYPE_McuApplication;
                    case FirmwareType.MCU_BootLoader:
                        return TYPE_McuBootloader;
                    case FirmwareType.Radio:
                        return TYPE_RadioApplication;
                    case FirmwareType.Radio_BootLoader:
                        return TYPE_RadioBootloader;
                    case FirmwareType.Radio_SoftDevice:
                        return TYPE_RadioSoftdevice;
                }
                return null;
            }
        }
    }
}

/*
 * Drives an FE-C trainer over Bluetooth LE. StartCommand turns power and slope commands into FE-C
 * pages, which SendPage wraps in an ANT frame and writes to the FE-C write characteristic. The
 * resistance mode is held only in this object. RecieveData unpacks frames from the read
 * characteristic into speed, cadence and power records. A capabilities page can switch slope
 * support, after which the new command list goes to the settings callback.
 */
using alroVel.Device.Command;
using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device.BLE
{
    /// <summary>
    /// Trainer speaking ANT+ FE-C over Bluetooth LE: FE-C pages travel as ANT messages (sync 0xA4,
    /// length, message id, channel, 8-byte page, XOR checksum) on the FE-C read and write
    /// characteristics. Power targets go as page 49, slope as page 51.
    /// </summary>
    public class dravivioDeviceBLEBrarelioFEC : dravivioDeviceBLEController
    {
        private const byte SYNC = 0xA4;
        private const byte MSG_ACKNOWLEDGED = 0x4F;
        private const byte PAGE_GENERAL = 0x10;
        private const byte PAGE_TRAINER = 0x19;
        private const byte PAGE_TARGET_POWER = 0x31;
        private const byte PAGE_TRACK_RESISTANCE = 0x33;
        private const byte PAGE_CAPABILITIES = 0x36;

        /// <summary>
        /// Reported by GetResistanceControlType and changed only by SetResistanceControlType;
        /// nothing is sent to the trainer.
        /// </summary>
        private dravivioDeviceTrainerControlMode resistanceMode = dravivioDeviceTrainerControlMode.PowerControl;
        /// <summary>
        /// Starts true, so SetSlope is offered until a capabilities page says otherwise.
        /// </summary>
        private bool slopeSupported = true;

        public dravivioDeviceBLEBrarelioFEC(writeAction writeMethod, FinishCommandWithResultDelegate commandMethod, dravivioIBleDevice controlledDevice, recordAction recMethod, settingsChangeDelagate settingChange = null)
            : base(writeMethod, commandMethod, controlledDevice, recMethod, settingChange)
        {
        }

        /// <summary>
        /// Send without waiting for the write response.
        /// </summary>
        public bool IgnoreConfirmation { get; set; }

        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            var list = new List<dravivioDeviceCommandType>(base.GetSupportedCommands());
            list.Add(dravivioDeviceCommandType.SetPower);
            // Follows slopeSupported, which RecieveData updates.
            if (slopeSupported)
                list.Add(dravivioDeviceCommandType.SetSlope);
            list.Add(dravivioDeviceCommandType.GetResistanceControlType);
            list.Add(dravivioDeviceCommandType.SetResistanceControlType);
            return list.ToArray();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            // A false from the base ends the command here; command types not handled below return
            // true after the base call.
            if (!base.StartCommand(cmd))
                return false;
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetPower:
                    // A null parameter returns false without finishing the command; the cast needs
                    // a boxed int.
                    if (cmd.Parameter == null)
                        return false;
                    // Target power in 0.25 W.
                    int quarterWatts = Math.Max(0, Math.Min(0xFFFF, (int)cmd.Parameter * 4));
                    // The value is clamped to 0..0xFFFF and sent low byte first in page bytes 6
                    // and 7: 250 W gives 1000, bytes 0xE8, 0x03; bytes 1 to 5 are 0xFF.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(SendPage(new byte[] { PAGE_TARGET_POWER, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, (byte)quarterWatts, (byte)(quarterWatts >> 8) })));
                    break;
                case dravivioDeviceCommandType.SetSlope:
                    // The parameter must be a boxed float.
                    if (cmd.Parameter == null)
                        return false;
                    // Grade in 0.01 % from -200 %; rolling resistance left to the trainer (0xFF).
                    int grade = (int)Math.Round(((float)cmd.Parameter + 200f) * 100f);
                    // The offset grade goes low byte first in page bytes 5 and 6: 5 % gives (5 +
                    // 200) × 100 = 20500, bytes 0x14, 0x50; -1 % gives 19900.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(SendPage(new byte[] { PAGE_TRACK_RESISTANCE, 0xFF, 0xFF, 0xFF, 0xFF, (byte)grade, (byte)(grade >> 8), 0xFF })));
                    break;
                case dravivioDeviceCommandType.GetResistanceControlType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, resistanceMode));
                    break;
                case dravivioDeviceCommandType.SetResistanceControlType:
                    if (cmd.Parameter == null)
                        return false;
                    resistanceMode = (dravivioDeviceTrainerControlMode)cmd.Parameter;
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
            }
            return true;
        }

        private bool SendPage(byte[] page)
        {
            // Length 9 covers the channel byte and the 8 page bytes; the message is sent as
            // acknowledged, on channel 5.
            var msg = new List<byte> { SYNC, 9, MSG_ACKNOWLEDGED, 5 };
            msg.AddRange(page);
            // The checksum is the XOR of every byte before it, sync byte included.
            msg.Add(msg.Aggregate((byte)0, (a, b) => (byte)(a ^ b)));
            // With IgnoreConfirmation set, both trailing flags passed to writeMethod are false.
            return writeMethod(BleApi.GUID_BRARELIO_FEC, BleApi.GUID_CHAR_BRARELIO_FEC_WRITE, msg.ToArray(), !IgnoreConfirmation, !IgnoreConfirmation);
        }

        public override void RecieveData(Guid characteristic, byte[] data)
        {
            base.RecieveData(characteristic, data);
            // Needs 12 bytes, the 4 header bytes plus the 8-byte page; other characteristics and
            // frames without the sync byte are dropped.
            if (characteristic != BleApi.GUID_CHAR_BRARELIO_FEC_READ || data == null || data.Length < 12 || data[0] != SYNC)
                return;
            var page = data.Skip(4).Take(8).ToArray();
            switch (page[0])
            {
                // Bytes 4 and 5, low byte first, divided by 1000: 8333 mm/s gives 8.333.
                case PAGE_GENERAL:
                    // Speed in mm/s.
                    RecordData(new[] { new dravivioAttributeValue(dravivioAttribute.Speed, (page[4] | page[5] << 8) / 1000.0) }, ReaderSource.Trainer_FEC_GeneralDataPage);
                    break;
                // Cadence is byte 2; power takes byte 5 plus the low four bits of byte 6: 0x2C and
                // 0x31 give 0x12C, 300 W.
                case PAGE_TRAINER:
                    // Instantaneous power is 12 bits.
                    RecordData(new[]
                    {
                        new dravivioAttributeValue(dravivioAttribute.Cadence, page[2]),
                        new dravivioAttributeValue(dravivioAttribute.Power, page[5] | (page[6] & 0x0F) << 8)
                    }, ReaderSource.Trainer_FEC_TrainerReader);
                    break;
                case PAGE_CAPABILITIES:
                    // Bit 2 of the capabilities: simulation (slope) mode.
                    bool slope = (page[7] & 0x04) != 0;
                    // Only a change rebuilds the command list and calls settingsChangeMethod,
                    // which may be null.
                    if (slope != slopeSupported)
                    {
                        slopeSupported = slope;
                        settingsChangeMethod?.Invoke(GetSupportedCommands());
                    }
                    break;
            }
        }
    }
}

/*
 * Controls a Kettler trainer over Bluetooth LE in power mode only. StartCommand writes the target
 * power to the Kettler service and answers resistance-mode queries with power control. RecieveData
 * turns speed notifications into speed records and button notifications into onRemoteControlAction
 * events.
 */
using alroVel.Device.Command;
using alroVel.Device.Trainer;
using System;
using System.Collections.Generic;

namespace alroVel.Device.BLE
{
    /// <summary>
    /// Kettler trainer over Bluetooth LE: target power is written to its target power
    /// characteristic (watts, little-endian), speed and buttons come as notifications.
    /// </summary>
    public class dravivioDeviceBLEKettler : dravivioDeviceBLEController, dravivioIDeviceRemoteControl
    {
        private const byte BUTTON_PLUS = 0x01;
        private const byte BUTTON_MINUS = 0x02;

        /// <summary>
        /// Raised with this controller as sender; the BlueGiga Kettler device re-raises it as its
        /// own.
        /// </summary>
        public event RemoteControlAction onRemoteControlAction;

        public dravivioDeviceBLEKettler(dravivioTrainerType trainerType, writeAction writeMethod, FinishCommandWithResultDelegate commandMethod, dravivioIBleDevice controlledDevice, recordAction recMethod)
            : base(writeMethod, commandMethod, controlledDevice, recMethod, null)
        {
        }

        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            var list = new List<dravivioDeviceCommandType>(base.GetSupportedCommands());
            list.Add(dravivioDeviceCommandType.SetPower);
            list.Add(dravivioDeviceCommandType.GetResistanceControlType);
            list.Add(dravivioDeviceCommandType.SetResistanceControlType);
            return list.ToArray();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
                return false;
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetPower:
                    if (cmd.Parameter == null)
                        return false;
                    // Negative targets become 0; the value is written as two bytes, low byte
                    // first: 300 W gives 0x2C, 0x01, with the write flag true.
                    int watts = Math.Max(0, (int)cmd.Parameter);
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(writeMethod(BleApi.GUID_KETTLER_Service, BleApi.GUID_CHAR_KETTLER_Target_Power, new[] { (byte)watts, (byte)(watts >> 8) }, true)));
                    break;
                case dravivioDeviceCommandType.GetResistanceControlType:
                    // Always power control, the only mode this controller accepts.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, dravivioDeviceTrainerControlMode.PowerControl));
                    break;
                case dravivioDeviceCommandType.SetResistanceControlType:
                    if (cmd.Parameter == null)
                        return false;
                    // Succeeds only when power control is requested; nothing is written or stored.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult((dravivioDeviceTrainerControlMode)cmd.Parameter == dravivioDeviceTrainerControlMode.PowerControl));
                    break;
            }
            return true;
        }

        public override void RecieveData(Guid characteristic, byte[] data)
        {
            base.RecieveData(characteristic, data);
            // Empty notifications are ignored after the base has handled them.
            if (data == null || data.Length == 0)
                return;
            // Dividing by 360 turns 0.01 km/h into metres per second: 3600 (36 km/h) gives 10.
            if (characteristic == BleApi.GUID_CHAR_KETTLER_Speed && data.Length >= 2)
            {
                // Speed in 0.01 km/h.
                RecordData(new[] { new dravivioAttributeValue(dravivioAttribute.Speed, (data[0] | data[1] << 8) / 360.0) }, ReaderSource.Kettler);
            }
            else if (characteristic == BleApi.GUID_CHAR_KETTLER_Buttons)
            {
                // Each bit is tested on its own, so one notification can raise plus and then
                // minus.
                if ((data[0] & BUTTON_PLUS) != 0)
                    onRemoteControlAction?.Invoke(this, RemoteControlActionType.Button_Ketller_Plus);
                if ((data[0] & BUTTON_MINUS) != 0)
                    onRemoteControlAction?.Invoke(this, RemoteControlActionType.Button_Kettler_Minus);
            }
        }
    }
}

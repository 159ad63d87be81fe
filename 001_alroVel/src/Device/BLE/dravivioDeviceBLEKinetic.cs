using alroVel.Device.Command;
using System;
using System.Collections.Generic;

namespace alroVel.Device.BLE
{
    /// <summary>
    /// Common part of the Kinetic trainers: the SDK decodes their packets with the trainer's system
    /// id, which is read from the device information service first. Both run the roll-down
    /// (spindown) calibration.
    /// </summary>
    public abstract class dravivioDeviceBLEKinetic : dravivioDeviceBLEController
    {
        protected byte[] systemID;

        /// <summary>
        /// Seconds of the last spindown, as the trainer reported it.
        /// </summary>
        protected float rollDownTime;

        protected dravivioDeviceBLEKinetic(writeAction writeMethod, FinishCommandWithResultDelegate commandMethod, dravivioIBleDevice controlledDevice, recordAction recMethod, settingsChangeDelagate settingChange = null)
            : base(writeMethod, commandMethod, controlledDevice, recMethod, settingChange)
        {
        }

        public override void RecieveData(Guid characteristic, byte[] data)
        {
            base.RecieveData(characteristic, data);
            if (characteristic == BleApi.GUID_CHAR_MODEL_SYSTEMID && data != null && data.Length > 0)
                systemID = data;
            else if (systemID == null && controlledDevice.SupportCharacterictic(BleApi.GUID_CHAR_MODEL_SYSTEMID))
                controlledDevice.ReadCharacteristicData(BleApi.GUID_CHAR_MODEL_SYSTEMID);
        }

        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            var list = new List<dravivioDeviceCommandType>(base.GetSupportedCommands());
            list.AddRange(new[]
            {
                dravivioDeviceCommandType.StartRollDownCalibration,
                dravivioDeviceCommandType.StopRollDownCalibration,
                dravivioDeviceCommandType.GetRollDownCalibrationStatus,
                dravivioDeviceCommandType.GetRollDownCalibrationType,
                dravivioDeviceCommandType.GetRollDownCalibrationSpeed,
                dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed,
                dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime,
                dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish,
                dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime,
                dravivioDeviceCommandType.GetRollDownCalibrationFailInstruction
            });
            return list.ToArray();
        }

        /// <summary>
        /// The trainer tells no remaining time: the rider coasts until it reports a result.
        /// </summary>
        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
                return false;
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 0f));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, rollDownTime));
                    break;
            }
            return true;
        }
    }
}

/*
 * Controls a Kinetic smart trainer in erg or simulation mode and runs its roll-down calibration.
 * Commands only store targets or send calibration messages. RecieveData decodes power and config
 * notifications once the base has a systemID, records power, speed and cadence, and then resends
 * the current target through SetResistance, which throttles writes to one every 2 seconds. While
 * calibration is running, those target writes are held back so they don't reach the control point.
 */
using alroVel.Device.Contoller;
using System;
using System.Collections.Generic;
using Kinetic;
using System.Linq;
using alroVel.Device.Command;

namespace alroVel.Device.BLE
{
    public class dravivioDeviceBLEKineticSmart : dravivioDeviceBLEKinetic
    {
        /// <summary>
        /// Chosen by SetResistanceControlType; SetResistance uses it to build either an erg or a
        /// simulation message.
        /// </summary>
        Kinetic.SmartControl.ControlMode targetMode;
        /// <summary>
        /// Updated from config notifications and mapped to the controller's status enum in
        /// GetRollDownCalibrationStatus.
        /// </summary>
        Kinetic.SmartControl.CalibrationState calibratioState;
        float resisranceSlope;
        bool calibrationRunning = false;
        float calibrationReqSpeed = 8.944444444444443f;
        DateTime lastResistanceSet = DateTime.MinValue;
        int resistanceWat = 100;

        public dravivioDeviceBLEKineticSmart(writeAction writeMethod, FinishCommandWithResultDelegate commandMethod, dravivioIBleDevice controlledDevice, recordAction recMethod, settingsChangeDelagate settingChange = null) : base(writeMethod, commandMethod, controlledDevice, recMethod, settingChange)
        {
        }

        public override void RecieveData(Guid characteristic, byte[] data)
        {
            base.RecieveData(characteristic, data);


            // Power decoding needs systemID from the base class; until it is set, nothing is
            // decoded and no resistance is sent.
            if (systemID == null)
                return;

            if (characteristic == BleApi.GUID_CHAR_KINETIC_SMART_PowerUuid)
            {
                Kinetic.SmartControl.PowerData pd = Kinetic.SmartControl.ProcessPowerData(data, systemID);
                // Speed is converted from km/h by dividing by 3.6, so 36 km/h is recorded as 10.
                RecordData(new dravivioAttributeValue[] { new dravivioAttributeValue(dravivioAttribute.Power, pd.power), new dravivioAttributeValue(dravivioAttribute.Speed, pd.speedKPH / 3.6f), new dravivioAttributeValue(dravivioAttribute.Cadence, pd.cadenceRPM) }, ReaderSource.KineticInRide);
            }
            else
                if (characteristic == BleApi.GUID_CHAR_KINETIC_SMART_ConfigUuid)
            {
                Kinetic.SmartControl.ConfigData cd = Kinetic.SmartControl.ProcessConfigData(data);

                // rollDownTime is inherited; the config notification supplies spin-down time,
                // calibration state and threshold speed.
                rollDownTime = (float)cd.spindownTime;
                calibratioState = cd.calibrationState;
                calibrationReqSpeed = (float)cd.calibrationThresholdKPH / 3.6f;
            }

            // Every notification tries to resend the target, so a new SetPower or SetSlope takes
            // effect on the next packet after the throttle allows it.
            if (!calibrationRunning)
                SetResistance();

        }

        void SetResistance()
        {
            // limit setting resistance to once every 2 sec

            var ts = DateTime.Now.Subtract(lastResistanceSet).TotalSeconds;

            // ts < 0 covers a clock set backwards. Because lastResistanceSet starts at MinValue,
            // the first call always sends.
            if (ts < 0 || ts > 2)
            {

                // The timestamp is taken before writing, so the next attempt waits 2 seconds
                // whatever the write returns.
                lastResistanceSet = DateTime.Now;

                byte[] msg = null;

                if (targetMode == SmartControl.ControlMode.ErgMode)
                {
                    // The cast to ushort keeps only the low 16 bits of the watts.
                    msg = Kinetic.SmartControl.SetErgModeCommandData((ushort)resistanceWat);
                }
                else
                {
                    float insline = resisranceSlope;

                    // Rider weight comes from Settings, two coefficients are fixed, and the stored
                    // slope is passed as the incline.
                    msg = Kinetic.SmartControl.SetSimulationModeCommandData((float)Settings.Weight, 0.004f, 0.6f, insline);
                }

                // Passes true as the last argument, where the Elite controller passes false for
                // its non-blocking try.
                writeMethod(BleApi.GUID_KINETIC_SMART_POWERSERVICE, BleApi.GUID_CHAR_KINETIC_SMART_ControlPointUuid, msg, true);
            }
        }

        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            var list = new List<dravivioDeviceCommandType>();

            list.AddRange(base.GetSupportedCommands());

            // Adds the three setters to whatever the base class reports.
            list.Add(dravivioDeviceCommandType.SetPower);
            list.Add(dravivioDeviceCommandType.SetSlope);
            list.Add(dravivioDeviceCommandType.SetResistanceControlType);

            return list.ToArray();
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
                return false;

            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.GetRollDownCalibrationType:

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType>(true, dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType.HitSpeed));

                    break;

                case dravivioDeviceCommandType.SetPower:

                    if (cmd.Parameter == null)
                        return false;

                    // Only stored here; the trainer receives it through SetResistance on a later
                    // notification.
                    resistanceWat = (int)cmd.Parameter;

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));

                    break;


                case dravivioDeviceCommandType.GetResistanceControlType:

                    var type = dravivioDeviceTrainerControlMode.PowerControl;

                    // Reports SlopeControl only in SimMode; in any other mode it reports
                    // PowerControl.
                    if (targetMode == Kinetic.SmartControl.ControlMode.SimMode)
                        type = dravivioDeviceTrainerControlMode.SlopeControl;

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, type));

                    break;
                case dravivioDeviceCommandType.SetResistanceControlType:

                    if (cmd.Parameter == null)
                        return false;

                    // Any value other than PowerControl selects SimMode.
                    if ((dravivioDeviceTrainerControlMode)cmd.Parameter == dravivioDeviceTrainerControlMode.PowerControl)
                    {
                        targetMode = Kinetic.SmartControl.ControlMode.ErgMode;
                    }
                    else
                    {
                        targetMode = Kinetic.SmartControl.ControlMode.SimMode;
                    }

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));

                    break;

                case dravivioDeviceCommandType.SetSlope:

                    if (cmd.Parameter == null)
                        return false;

                    resisranceSlope = (float)cmd.Parameter;

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));

                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed:

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, calibrationReqSpeed));


                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationStatus:

                    dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus status = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Not_Calibrated;

                    // States not listed here leave the status at Not_Calibrated.
                    switch (calibratioState)
                    {
                        case SmartControl.CalibrationState.Calibrating:
                        case SmartControl.CalibrationState.WaitingForReset:
                            status = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                            break;

                        case SmartControl.CalibrationState.CalibrationSuccessful:
                            status = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Success;
                            break;
                        case SmartControl.CalibrationState.CalibrationFailed:
                            status = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                            break;

                        case SmartControl.CalibrationState.NotStarted:
                        case SmartControl.CalibrationState.WaitingForBoost:
                            status = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init;

                            break;
                    }

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus>(true, status));

                    break;

                case dravivioDeviceCommandType.StartRollDownCalibration:

                    // Setting this first stops RecieveData from sending resistance writes during
                    // calibration.
                    calibrationRunning = true;

                    byte[] msg = Kinetic.SmartControl.StartCalibrationCommandData();

                    writeMethod(BleApi.GUID_KINETIC_SMART_POWERSERVICE, BleApi.GUID_CHAR_KINETIC_SMART_ControlPointUuid, msg, true);

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));

                    break;

                case dravivioDeviceCommandType.StopRollDownCalibration:

                    calibrationRunning = false;

                    msg = Kinetic.SmartControl.StopCalibrationCommandData();

                    writeMethod(BleApi.GUID_KINETIC_SMART_POWERSERVICE, BleApi.GUID_CHAR_KINETIC_SMART_ControlPointUuid, msg, true);

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));

                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime:
                    // A fixed 5 is returned whatever the trainer reports.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 5));
                    break;

                // not in baseclass only for hitspeed
                case dravivioDeviceCommandType.GetRollDownCalibrationSpeed:

                    var spd = controlledDevice.GetCurrectValueByAttribute(dravivioAttribute.Speed);

                    double speed = 0;

                    if (spd != null && spd.IsValid)
                    {
                        speed = spd.Value;
                    }

                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)speed));

                    break;


                case dravivioDeviceCommandType.GetRollDownCalibrationFailInstruction:
                    // An instruction is returned only after a failed calibration; otherwise the
                    // command finishes as failed.
                    if (calibratioState == Kinetic.SmartControl.CalibrationState.CalibrationFailed)
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<string>(true, "Tighten resistatance"));
                    else
                        FinishCommandWithFailResult(cmd, "No message to display");
                    break;

            }



            // Returns true for every command the base accepted, including types this switch
            // doesn't handle; only a null parameter returns false.
            return true;
        }
    }
}

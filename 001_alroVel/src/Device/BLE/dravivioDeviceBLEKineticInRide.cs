/*
 * Extends the Kinetic BLE device with the roll-down calibration flow of the inRide sensor. Each
 * notification on the Kinetic power characteristic is decoded with the system ID and recorded as
 * power, speed and cadence. Its sensor state and calibration result are kept in fields.
 * StartCommand answers calibration queries from those cached fields and writes start or stop
 * commands to the control point, so status answers reflect only the last decoded power
 * notification. Nothing is decoded while systemID is null.
 */
using static Kinetic.InRide;
using System;
using alroVel.Device.Command;
using alroVel.Device.Contoller;

namespace alroVel.Device.BLE
{
    public class dravivioDeviceBLEKineticInRide : dravivioDeviceBLEKinetic
    {
        public dravivioDeviceBLEKineticInRide(writeAction writeMethod, FinishCommandWithResultDelegate commandMethod, dravivioIBleDevice controlledDevice, recordAction recMethod, settingsChangeDelagate settingChange = null) : base(writeMethod, commandMethod, controlledDevice, recMethod, settingChange)
        {
        }

        /// <summary>
        /// The last sensor state and calibration result from a decoded power notification. They
        /// decide which calibration commands StartCommand accepts and what status it reports.
        /// </summary>
        SensorState state;
        SensorCalibrationResult calibrationResult;
        bool proFly = false;
        public override void RecieveData(Guid characteristic, byte[] data)
        {
            // The base handler runs first. Decoding below needs systemID, so notifications that
            // arrive before it is known are dropped.
            base.RecieveData(characteristic, data);

            if (systemID == null)
                return;
            
            if (characteristic == BleApi.GUID_CHAR_KINETIC_PowerUuid)
            {
                // ProcessPowerData needs the system ID as well as the raw bytes. Its result
                // carries both the readings and the calibration fields cached below.
                PowerData pd = ProcessPowerData(data, systemID);

                // Speed arrives in km/h and is recorded divided by 3.6, so 36 km/h is recorded as
                // 10. Power and cadence pass through unchanged.
                RecordData(new dravivioAttributeValue[] { new dravivioAttributeValue(dravivioAttribute.Power, pd.power),
                    new dravivioAttributeValue(dravivioAttribute.Speed, pd.speedKPH / 3.6f),
                    new dravivioAttributeValue(dravivioAttribute.Cadence, pd.cadenceRPM) }, ReaderSource.KineticInRide);
                
                proFly = pd.proFlywheel;
                state = pd.state;
                // rollDownTime is not declared in this class. It takes the last spin-down result
                // time, cast to float.
                rollDownTime = (float)pd.lastSpindownResultTime;
                calibrationResult = pd.calibrationResult;

                Console.Out.WriteLine(String.Format("state={0} calibration={1}", state, calibrationResult));
            }
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {

            // Commands the base rejects are rejected here too, before any Kinetic-specific
            // handling.
            if (base.StartCommand(cmd) == false)
                return false; 

            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.GetRollDownCalibrationType:
                    // The calibration type, and the required speed and time below, are fixed
                    // answers and are not read from the sensor.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType>(true,
                        dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType.HitSpeed));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 8.944445f));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationStatus:
                    {
                        // Not_Calibrated is the fallback for any state not listed. It is also used
                        // for an Indeterminate state whose result is neither a failure nor
                        // Success.
                        dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus calibration_status = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Not_Calibrated;
                        if (state == SensorState.Calibrating_Init)
                            calibration_status = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init;
                        else if (state == SensorState.Calibrating_WaitingForCoast)
                            calibration_status = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                        else if (state == SensorState.Calibrating)
                            calibration_status = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                        else if (state == SensorState.Indeterminate)
                        {
                            if (calibrationResult == SensorCalibrationResult.NoDataFromTrainer
                                || calibrationResult == SensorCalibrationResult.RollDownTimeTooLow
                                || calibrationResult == SensorCalibrationResult.RollDownTimeTooHigh
                                || calibrationResult == SensorCalibrationResult.TimeOut)
                                calibration_status = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                            else if (calibrationResult == SensorCalibrationResult.Success)
                                calibration_status = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Success;
                        }

                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus>(true,
                            calibration_status));
                        break;
                    }
                case dravivioDeviceCommandType.StartRollDownCalibration:
                    // A start is only written while the state is Indeterminate. The command
                    // finishes as successful once the write is issued, before the sensor reports
                    // any new state.
                    if (state == SensorState.Indeterminate)
                    {
                        byte[] calibData = StartCalibrationCommandData(systemID);
                        writeMethod(BleApi.GUID_KINETIC_IN_RIDE_POWERSERVICE, BleApi.GUID_CHAR_KINETIC_ControlPointUuid, calibData, true);
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    }
                    else
                    {
                        FinishCommandWithFailResult(cmd, "calibration is already running");
                    }

                    break;
                case dravivioDeviceCommandType.StopRollDownCalibration:
                    // Stop mirrors start: it is allowed only while the cached state is something
                    // other than Indeterminate.
                    if(state != SensorState.Indeterminate)
                    {
                        
                        byte[] calibData = StopCalibrationCommandData(systemID);
                        writeMethod(BleApi.GUID_KINETIC_IN_RIDE_POWERSERVICE, BleApi.GUID_CHAR_KINETIC_ControlPointUuid, calibData, true);
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    }
                    else
                    {
                        FinishCommandWithFailResult(cmd, "calibration is not running");
                    }
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 5.0f));
                    break;
                case dravivioDeviceCommandType.GetRollDownCalibrationSpeed:
                    {
                        // Speed is read back from the controlled device's current Speed value,
                        // which RecieveData records already divided by 3.6. A null or invalid
                        // value is reported as 0.
                        dravivioDeviceAttributeValue aValue = controlledDevice.GetCurrectValueByAttribute(dravivioAttribute.Speed);
                        double val = 0;
                        if(aValue != null && aValue.IsValid)
                        {
                            val = aValue.Value;
                        }
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)val));
                        break;
                    }
                        
                case dravivioDeviceCommandType.GetRollDownCalibrationFailInstruction:
                    // Advice is only given while the state is Indeterminate. RollDownTimeTooLow
                    // asks to loosen and TooHigh to tighten. Any other result, including Success
                    // and TimeOut, yields an empty string.
                    if (state == SensorState.Indeterminate)
                    {
                        switch (calibrationResult)
                        {
                            case SensorCalibrationResult.RollDownTimeTooLow:
                                FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<string>(true, "Loosen resistatance"));
                                break;
                            case SensorCalibrationResult.RollDownTimeTooHigh:
                                FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<string>(true, "Tighten resistatance"));
                                break;
                            case SensorCalibrationResult.NoDataFromTrainer:
                                FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<string>(true, "In case of ProFlyWheel loosed otherwise tighten resistance"));
                                break;
                            default:
                                FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<string>(true, ""));
                                break;
                        }
                    }
                    else
                    {
                        FinishCommandWithFailResult(cmd, "calibration is not running");
                    }
                    break;
                // Other command types get no result here, and the method still returns true once
                // the base has accepted them.
                default:
                    break;
            }



                return true;
        }
    }
}

/*
 * Drives a smart trainer over BLE. Resistance and roll-down calibration commands become short byte
 * frames written to the trainer's control characteristic, and the trainer's acknowledgements are
 * read back. StartCommand only stores targets (watts, slope, control mode) and calibration
 * requests in fields and writes nothing itself. RecieveData runs on every incoming notification:
 * it parses acknowledgements, then, unless a frame went out within the last second, steps a state
 * machine that handles calibration first, then puts the trainer into erg or sim mode, then resends
 * the current target until it is acknowledged. A new target set by a command therefore reaches the
 * trainer on a later notification, not at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Device.Command;
using alroVel.Device.Contoller;

namespace alroVel.Device.BLE
{
    public class dravivioDeviceBleKickr : dravivioDeviceBLEController
    {
        private const int WF_WCPMCP_RESPONSE_TO_OPCODE_OFFSET = 0;

        private const int WF_WCPMCP_RESPONSE_CODE_OFFSET = 1;

        private const int WF_WCPMCP_RESPONSE_ERROR_OFFSET = 2;

        private const int WF_WCPMCP_RESPONSE_PARAMS_OFFSET = 3;

        private const int WF_WCPMCP_TRAINER_SPINDOWN_RESULT_OFFSET = 0;

        /// <summary>
        /// With this value at 0, both the reported time to finish and the Progress countdown in
        /// RecieveData always work out to 0 seconds.
        /// </summary>
        private const double KICKR_CALIBRATION_REQUIRED_TIME = 0;

        /// <summary>
        /// Calibration speed threshold in km/h; it is compared against speed * 3.6 and reported
        /// divided by 3.6, so 38 gives about 10.56 per second.
        /// </summary>
        private const float KICKR_CALIBRATION_REQUIRED_SPEED_KPH = 38f;

        /// <summary>
        /// Current calibration phase, shared by StartCommand (start/stop requests) and RecieveData
        /// (Init to Coast to Success or Failed).
        /// </summary>
        private dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus calibrationStatus;

        /// <summary>
        /// Time of the last frame written to the trainer; RecieveData skips the state machine while
        /// this is less than a second old, so writes are spaced apart.
        /// </summary>
        private DateTime lastOutput = DateTime.MinValue;

        /// <summary>
        /// MinValue means the spin-down has not been acknowledged yet; it is set on that
        /// acknowledgement and reset again when coasting starts, which begins the 60 second wait
        /// for a result.
        /// </summary>
        private DateTime spinDownStarted = DateTime.MinValue;

        /// <summary>
        /// Mode the trainer last acknowledged; it is set back to standard whenever erg or sim mode
        /// must be sent again.
        /// </summary>
        private KICKR_MODE internalMode = KICKR_MODE.standard;

        /// <summary>
        /// Moment coasting began; GetRollDownCalibrationTimeToFinish and the Progress branch count
        /// down from it.
        /// </summary>
        private DateTime calibrationInitTime = DateTime.MinValue;

        /// <summary>
        /// Target watts for erg mode; it is narrowed to ushort when sent, so only non-negative
        /// values up to 65535 go out intact.
        /// </summary>
        protected int resistanceWat = 25;

        protected dravivioDeviceTrainerControlMode resistanceMode;

        /// <summary>
        /// True once the trainer has acknowledged the current target; any real change of mode,
        /// watts or slope clears it so RecieveData sends the target again.
        /// </summary>
        private bool resistanceConfirmed;

        protected float resistanceSlope;

        public dravivioDeviceBleKickr(dravivioDeviceBLEController.writeAction writeMethod, dravivioDeviceBLEController.FinishCommandWithResultDelegate commandMethod, dravivioIBleDevice controlledDevice, dravivioDeviceBLEController.recordAction recMethod, dravivioDeviceBLEController.settingsChangeDelagate settingChange = null) : base(writeMethod, commandMethod, controlledDevice, recMethod, settingChange)
        {
        }

        /// <summary>
        /// Reports the base controller's commands plus the twelve trainer and calibration commands
        /// listed here; a command the base already reports appears twice, since nothing removes
        /// duplicates.
        /// </summary>
        public override dravivioDeviceCommandType[] GetSupportedCommands()
        {
            List<dravivioDeviceCommandType> list = new List<dravivioDeviceCommandType>();
            list.AddRange(from x in base.GetSupportedCommands()
                          select x);
            list.AddRange(new dravivioDeviceCommandType[]
            {
            dravivioDeviceCommandType.SetPower, //SetErgMode
			dravivioDeviceCommandType.SetSlope, //SetSimMode
			dravivioDeviceCommandType.GetResistanceControlType,
                dravivioDeviceCommandType.SetResistanceControlType,
                dravivioDeviceCommandType.StartRollDownCalibration,
                dravivioDeviceCommandType.StopRollDownCalibration,
                dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish,
                dravivioDeviceCommandType.GetRollDownCalibrationStatus,
                dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed,
                dravivioDeviceCommandType.GetRollDownCalibrationSpeed,
                dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime,
                dravivioDeviceCommandType.GetRollDownCalibrationType
            });
            return list.ToArray();
        }

        /// <summary>
        /// Returns false when the base rejects the command or when a setter gets a null parameter;
        /// in the null case no result is reported for the command. All other handled types finish
        /// immediately from stored fields, and the actual writes are left to RecieveData.
        /// </summary>
        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (!base.StartCommand(cmd))
            {
                return false;
            }
            dravivioDeviceCommandType commandType = cmd.CommandType;
            switch (commandType)
            {
                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed:
                    // Reports the threshold converted from km/h, e.g. 38 / 3.6 ≈ 10.56.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, KICKR_CALIBRATION_REQUIRED_SPEED_KPH/3.6f));
                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish:
                    {
                        double val = KICKR_CALIBRATION_REQUIRED_TIME;
                        // Before coasting starts the full required time is reported; afterwards
                        // the remainder, floored at 0.
                        if (calibrationInitTime != DateTime.MinValue)
                        {
                            val = Math.Max(0, KICKR_CALIBRATION_REQUIRED_TIME - DateTime.Now.Subtract(calibrationInitTime).TotalSeconds);
                        }
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)val));
                    }
                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationStatus:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus>(true, calibrationStatus));
                    break;

                case dravivioDeviceCommandType.StartRollDownCalibration:
                    // A new run is refused while one is in Init, Coast or Progress; from any other
                    // status it may restart.
                    if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast ||
                        calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init ||
                        calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
                    {
                        FinishCommandWithFailResult(cmd, "calibration is in progress already");
                    }
                    else
                    {
                        // Clearing both timestamps makes RecieveData send the spin-down request
                        // again, because it keys on spinDownStarted being MinValue.
                        calibrationInitTime = DateTime.MinValue;
                        spinDownStarted = DateTime.MinValue;
                        calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init;
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    }
                    break;

                // Stopping only marks the run as failed locally and sends no frame; if coasting
                // had begun, the 100 W power-control target set there stays in place.
                case dravivioDeviceCommandType.StopRollDownCalibration:
                    if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast ||
                        calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init ||
                        calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
                    {
                        calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    }
                    else
                    {
                        FinishCommandWithFailResult(cmd, "calibration is not running");
                    }
                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)KICKR_CALIBRATION_REQUIRED_TIME));
                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType>(true, dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType.HitSpeed));
                    break;

                case dravivioDeviceCommandType.GetRollDownCalibrationSpeed:
                    {
                        // Power is passed in so the speed can be estimated from it when the
                        // trainer reports no valid speed.
                        var powerValue = controlledDevice.GetCurrectValueByAttribute(dravivioAttribute.Power);
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, GetCalibrationSpeed(powerValue)));
                    }
                    break;

                case dravivioDeviceCommandType.GetResistanceControlType:
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, resistanceMode));
                    break;

                case dravivioDeviceCommandType.SetResistanceControlType:
                    if (cmd.Parameter == null)
                    {
                        return false;
                    }
                    // Only a real change clears the confirmation, as for the values below.
                    if (resistanceMode != (dravivioDeviceTrainerControlMode)(cmd.Parameter))
                    {
                        resistanceMode = (dravivioDeviceTrainerControlMode)(cmd.Parameter);
                        resistanceConfirmed = false;
                    }
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;

                case dravivioDeviceCommandType.SetPower:
                    if (cmd.Parameter == null)
                    {
                        return false;
                    }
                    // Parameter must be a boxed int, and for SetSlope below a boxed float, because
                    // unboxing needs the exact type.
                    if (resistanceWat != (int)cmd.Parameter)
                    {
                        resistanceWat = (int)cmd.Parameter;
                        resistanceConfirmed = false;
                    }
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;

                case dravivioDeviceCommandType.SetSlope:
                    if (cmd.Parameter == null)
                    {
                        return false;
                    }
                    if (resistanceSlope != (float)cmd.Parameter)
                    {
                        resistanceSlope = (float)cmd.Parameter;
                        resistanceConfirmed = false;
                    }
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Prefers a valid reported speed and returns it as is; otherwise it estimates speed from
        /// power, using rider weight from Settings or 70 when Settings is null, with a third
        /// argument of 0. Without valid speed or power it returns 0, which never passes the
        /// calibration threshold.
        /// </summary>
        private float GetCalibrationSpeed(dravivioDeviceAttributeValue powerValue)
        {
            //bike spins itself, we do not know how fast -> deduct from power
            var speedValue = controlledDevice.GetCurrectValueByAttribute(dravivioAttribute.Speed);
            if (speedValue == null || !speedValue.IsValid)
            {
                if (powerValue == null || !powerValue.IsValid)
                {
                    return 0f;
                }

                if (Settings != null)
                {
                    return (float)Route.dravivioRouteMath.GetSpeedFromWat(powerValue.Value, Settings.Weight, 0);
                }
                return (float)Route.dravivioRouteMath.GetSpeedFromWat(powerValue.Value, 70, 0); //no settings == static route
            }
            return (float)speedValue.Value;
        }

        /// <summary>
        /// Builds the sim-mode frame: opcode, then three 16-bit little-endian values. Weight is
        /// scaled by 100, e.g. 75 kg gives 7500 = 0x1D4C, sent as 0x4C, 0x1D. The other two
        /// coefficients are fixed at 40 and 600.
        /// </summary>
        private void trainerSetSimMode(float weight)
        {
            lastOutput = DateTime.Now;
            //total weight 
            ushort wTotalWeightKG = (ushort)(weight * 100.0f);
            //coeff. of rolling resistance
            ushort wRollingCoeff = 40;
            //wind resistance
            ushort wWindCoeff = 600;

            byte[] modeSim = new byte[] {
                    (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_SET_SIM_MODE,
                    (byte)(wTotalWeightKG),
                    (byte)(wTotalWeightKG >> 8),
                    (byte)(wRollingCoeff),
                    (byte)(wRollingCoeff >> 8),
                    (byte)(wWindCoeff),
                    (byte)(wWindCoeff >> 8)
                };
            writeMethod(BleApi.GUID_POWER, BleApi.GUID_CHAR_KICKER, modeSim, true, false);
        }

        /// <summary>
        /// Maps a percentage grade onto 0..65535: 5 becomes 0.05, then 1.05, then 1.05 * 32768 =
        /// 34406 (0x8666), sent low byte first as 0x66, 0x86. Grades beyond ±100 are clamped first,
        /// so -100 sends 0.
        /// </summary>
        private void trainerSetGrade(float fGrade)
        {
            lastOutput = DateTime.Now;

            fGrade /= 100f;

            if (fGrade > 1.0f)
                fGrade = 1.0f;
            else if (fGrade < -1.0f)
                fGrade = -1.0f;

            fGrade += 1.0f;        //0 to 2
            ushort wGradeBinary = (ushort)(fGrade * 65536f / 2.0f); //0 - FFFF -> binary

            byte[] modeChange;
            modeChange = new byte[]{
                    (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_SET_GRADE,
                    (byte)(wGradeBinary),
                    (byte)(wGradeBinary >> 8)
                };
            writeMethod(BleApi.GUID_POWER, BleApi.GUID_CHAR_KICKER, modeChange, true, false);
        }

        /// <summary>
        /// Single-byte frame holding only the spin-down opcode; its acknowledgement sets
        /// spinDownStarted.
        /// </summary>
        private void trainerInitSpindown()
        {
            lastOutput = DateTime.Now;
            var modeChange = new byte[] {
                    (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_INIT_SPINDOWN,
                };
            writeMethod(BleApi.GUID_POWER, BleApi.GUID_CHAR_KICKER, modeChange, true, false);
        }

        /// <summary>
        /// Erg frame: opcode followed by watts little-endian, e.g. 250 W gives 0xFA, 0x00.
        /// </summary>
        private void trainerSetErgMode(ushort usWatts)
        {
            lastOutput = DateTime.Now;
            var modeChangeErg = new byte[] {
                    (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_SET_ERG_MODE,
                    (byte)(usWatts),
                    (byte)(usWatts >> 8)
                };
            writeMethod(BleApi.GUID_POWER, BleApi.GUID_CHAR_KICKER, modeChangeErg, true, false);
        }

        /// <summary>
        /// Every notification from any characteristic drives the state machine below; only frames
        /// on the trainer's control characteristic are parsed as acknowledgements.
        /// </summary>
        public override void RecieveData(Guid characteristic, byte[] data)
        {
            base.RecieveData(characteristic, data);
            if (characteristic == BleApi.GUID_CHAR_KICKER)
            {
                // An acknowledgement has the response opcode in byte 0 and the opcode it answers
                // in byte 1. The erg frame carries the watts, so acknowledging it also confirms
                // the power target.
                if ((data[0] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_RESPONSE) && (data[1] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_SET_ERG_MODE))
                {
                    internalMode = KICKR_MODE.ergo;
                    if (resistanceMode == dravivioDeviceTrainerControlMode.PowerControl)
                    {
                        resistanceConfirmed = true;
                    }
                }
                // A sim-mode acknowledgement only records the mode; the slope is confirmed
                // separately, by the grade acknowledgement below.
                if ((data[0] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_RESPONSE) && (data[1] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_SET_SIM_MODE))
                {
                    internalMode = KICKR_MODE.sim;
                }
                // A grade acknowledgement counts only in slope control after sim mode has been
                // acknowledged, so an early or stray grade reply does not mark the target as
                // confirmed.
                if ((data[0] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_RESPONSE) && (data[1] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_SET_GRADE) && resistanceMode == dravivioDeviceTrainerControlMode.SlopeControl && internalMode == KICKR_MODE.sim)
                {
                    resistanceConfirmed = true;
                }
                if ((data[0] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_RESPONSE) && (data[1] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_INIT_SPINDOWN))
                {
                    //roll down init
                    spinDownStarted = DateTime.Now;
                }
                // A spin-down result frame starts with its own opcode rather than the response
                // opcode; its arrival alone marks calibration successful, whatever its contents.
                if (data[0] == (byte)wf_wcpmcp_op_code_t.WF_WCPMCP_OPCODE_TRAINER_SPINDOWN_RESULT)
                {
                    calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Success;
                }
            }
            // When a frame went out less than a second ago, the state machine waits. A zero or
            // negative difference, such as a clock that moved back, does not block it.
            double diffNow = DateTime.Now.Subtract(lastOutput).TotalSeconds;
            if (diffNow > 0 && diffNow <= 1)
            {
                return;
            }

            var powerValue = controlledDevice.GetCurrectValueByAttribute(dravivioAttribute.Power);

            // Calibration takes priority: while a run is active, every pass returns before any
            // resistance frame is sent.
            if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init)
            {
                // The spin-down request is resent on each unthrottled pass until its
                // acknowledgement sets spinDownStarted.
                if (spinDownStarted == DateTime.MinValue)
                {
                    trainerInitSpindown();
                    return;
                }

                var speed = GetCalibrationSpeed(powerValue);
                var diffSpinDown = DateTime.Now.Subtract(spinDownStarted).TotalSeconds;
                //start calibration after 38km/h is reached && spinDown time elapsed
                if ((speed * 3.6f > KICKR_CALIBRATION_REQUIRED_SPEED_KPH && diffSpinDown > 5) )
                {
                    calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                    // The calibration load replaces the user's mode and target: power control at
                    // 100 W, unconfirmed, with the trainer mode reset, so after the run ends the
                    // next pass sends erg mode with 100 W.
                    resistanceMode = dravivioDeviceTrainerControlMode.PowerControl;
                    resistanceWat = 100;
                    resistanceConfirmed = false;
                    internalMode = KICKR_MODE.standard;

                    calibrationInitTime = DateTime.Now;
                    spinDownStarted = DateTime.Now;
                }
                return;
            }
            else if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
            {
                // Same countdown as in StartCommand; with the required time at 0 it is already 0,
                // so Progress moves straight to Coast and restarts the 60 second wait.
                double val = KICKR_CALIBRATION_REQUIRED_TIME;
                if (calibrationInitTime != DateTime.MinValue)
                {
                    val = Math.Max(0, KICKR_CALIBRATION_REQUIRED_TIME - DateTime.Now.Subtract(calibrationInitTime).TotalSeconds);
                }
                if (val == 0)
                {
                    calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
                    spinDownStarted = DateTime.Now;
                }
                return;
            }
            else if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast)
            {
                if (spinDownStarted != DateTime.MinValue)
                { //wait for spinDown result
                    // With no spin-down result within 60 seconds of coasting start, the run fails.
                    if (DateTime.Now.Subtract(spinDownStarted).TotalSeconds > 60)
                    {
                        calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
                    }
                    return;
                }
            }

            // Erg or sim mode has to be acknowledged before any target is sent; each pass sends at
            // most one frame and returns.
            if (resistanceMode == dravivioDeviceTrainerControlMode.PowerControl && internalMode != KICKR_MODE.ergo)
            {
                trainerSetErgMode((ushort)resistanceWat);
                return;
            }

            if (resistanceMode == dravivioDeviceTrainerControlMode.SlopeControl && internalMode != KICKR_MODE.sim)
            {
                // Sim mode uses Settings.Weight as the total weight.
                trainerSetSimMode((float)Settings.Weight);
                return;
            }

            // Until confirmed, the target is resent on every unthrottled pass, so lost
            // acknowledgements are retried about once per second.
            if (resistanceConfirmed == false)
            {
                if (resistanceMode == dravivioDeviceTrainerControlMode.PowerControl)
                {
                    trainerSetErgMode((ushort)resistanceWat);
                }
                else
                {
                    // Any mode other than power control is treated as slope here.
                    trainerSetGrade(resistanceSlope);
                }
            }
            else
            {
                // When confirmed but no valid power is arriving, both flags are cleared so the
                // next passes set the mode again and resend the target.
                if (powerValue == null || !powerValue.IsValid)
                { //if receives no values, try again
                    internalMode = KICKR_MODE.standard;
                    resistanceConfirmed = false;
                }
            }
        }
        /// <summary>
        /// Trainer modes tracked from acknowledgements, with standard meaning no mode is confirmed.
        /// </summary>
        public enum KICKR_MODE { resistance, standard, ergo, sim };

        /// <summary>
        /// Each member is a distinct single bit, from 1 up to 33554432, in the same order as the
        /// opcodes below, so several can be combined as flags.
        /// </summary>
        public enum WFWCPMCPResponeTo_t
        {
            WF_WCPMCP_RESPONSE_TO_NONE = 0,
            WF_WCPMCP_RESPONSE_TO_FACTORY_CALIBRATE = 1,
            WF_WCPMCP_RESPONSE_TO_SET_SLOPE = 2,
            WF_WCPMCP_RESPONSE_TO_SET_TEMP_SLOPE = 4,
            WF_WCPMCP_RESPONSE_TO_ENABLE_ANT_RADIO = 8,
            WF_WCPMCP_RESPONSE_TO_ASSIGN_DEVICE_INFO = 16,
            WF_WCPMCP_RESPONSE_TO_READ_TEMPERATURE = 32,
            WF_WCPMCP_RESPONSE_TO_READ_CALIBRATION = 64,
            WF_WCPMCP_RESPONSE_TO_READ_DEVICE_INFO = 128,
            WF_WCPMCP_RESPONSE_TO_READ_ACCELEROMETER = 256,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_RESISTANCE_MODE = 512,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_STANDARD_MODE = 1024,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_ERG_MODE = 2048,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_SIM_MODE = 4096,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_CRR = 8192,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_C = 16384,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_GRADE = 32768,
            WF_WCPMCP_RESPONSE_TO_TRAINER_INIT_SPINDOWN = 65536,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_WIND_SPEED = 131072,
            WF_WCPMCP_RESPONSE_TO_TRAINER_SET_WHEEL_CIRCUMFERENCE = 262144,
            WF_WCPMCP_RESPONSE_TO_TRAINER_READ_MODE = 524288,
            WF_WCPMCP_RESPONSE_TO_CONNECT_ANT_SENSOR = 1048576,
            WF_WCPMCP_RESPONSE_TO_TRAINER_TEST_OP = 2097152,
            WF_WCPMCP_RESPONSE_TO_KURT_SET_DRIVE_CIRCUMFERENCE = 4194304,
            WF_WCPMCP_RESPONSE_TO_KURT_SET_SPINDOWN_PARAMS = 8388608,
            WF_WCPMCP_RESPONSE_TO_KURT_SET_DRAG_PARAMS = 16777216,
            WF_WCPMCP_RESPONSE_TO_KURT_SET_MOMENT_OF_INERTIA = 33554432
        }

        /// <summary>
        /// Command bytes of the control characteristic; unnumbered members follow the previous
        /// value, e.g. TRAINER_SET_ERG_MODE = 66, TRAINER_SET_SIM_MODE = 67, TRAINER_SET_GRADE = 70
        /// and TRAINER_INIT_SPINDOWN = 73.
        /// </summary>
        public enum wf_wcpmcp_op_code_t
        {
            WF_WCPMCP_OPCODE_RESPONSE = 1,
            WF_WCPMCP_OPCODE_RESERVED_02,
            WF_WCPMCP_OPCODE_FACTORY_CALIBRATE,
            WF_WCPMCP_OPCODE_SET_SLOPE,
            WF_WCPMCP_OPCODE_SET_TEMP_SLOPE,
            WF_WCPMCP_OPCODE_ENABLE_ANT_RADIO,
            WF_WCPMCP_OPCODE_ASSIGN_DEVICE_INFO,
            WF_WCPMCP_OPCODE_READ_TEMPERATURE,
            WF_WCPMCP_OPCODE_READ_CALIBRATION,
            WF_WCPMCP_OPCODE_READ_DEVICE_INFO,
            WF_WCPMCP_OPCODE_RESERVED_20 = 32,
            WF_WCPMCP_OPCODE_READ_ACCELEROMETER,
            WF_WCPMCP_OPCODE_TRAINER_SET_RESISTANCE_MODE = 64,
            WF_WCPMCP_OPCODE_TRAINER_SET_STANDARD_MODE,
            WF_WCPMCP_OPCODE_TRAINER_SET_ERG_MODE,
            WF_WCPMCP_OPCODE_TRAINER_SET_SIM_MODE,
            WF_WCPMCP_OPCODE_TRAINER_SET_CRR,
            WF_WCPMCP_OPCODE_TRAINER_SET_C,
            WF_WCPMCP_OPCODE_TRAINER_SET_GRADE,
            WF_WCPMCP_OPCODE_TRAINER_SET_WIND_SPEED,
            WF_WCPMCP_OPCODE_TRAINER_SET_WHEEL_CIRCUMFERENCE,
            WF_WCPMCP_OPCODE_TRAINER_INIT_SPINDOWN,
            WF_WCPMCP_OPCODE_TRAINER_READ_MODE,
            WF_WCPMCP_OPCODE_TRAINER_CONNECT_ANT_SENSOR = 79,
            WF_WCPMCP_OPCODE_TRAINER_TEST_OP,
            WF_WCPMCP_OPCODE_TRAINER_SPINDOWN_RESULT = 90,
            WF_WCPMCP_OPCODE_KURT_SET_DRIVE_CIRCUMFERENCE = 128,
            WF_WCPMCP_OPCODE_KURT_SET_SPINDOWN_PARAMS,
            WF_WCPMCP_OPCODE_KURT_SET_DRAG_PARAMS,
            WF_WCPMCP_OPCODE_KURT_SET_MOMENT_OF_INERTIA,
            WF_WCPMCP_OPCODE_KURT_SPINDOWN_RESULT = 138
        }

        /// <summary>
        /// Result codes numbered 0 to 5 in order, then TRAINER_ERROR at 64.
        /// </summary>
        public enum wf_wcpmcp_response_t
        {
            WF_WCPMCP_RESPONSE_RESERVED,
            WF_WCPMCP_RESPONSE_SUCCESS,
            WF_WCPMCP_RESPONSE_OPCODE_NOT_SUPPORTED,
            WF_WCPMCP_RESPONSE_UNSPECIFIED_ERROR,
            WF_WCPMCP_RESPONSE_AUTHENTICATE_FAILED,
            WF_WCPMCP_RESPONSE_CALIBRATION_ERROR,
            WF_WCPMCP_RESPONSE_TRAINER_ERROR = 64
        }
    }
}
